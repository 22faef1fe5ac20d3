/*
 * Reads plans from ke_hoach_tiem through Dapper against Oracle, limited either to the facilities
 * of one xa_id or to given facility ids. GetListKeHoachTiemByCapKhuVuc returns one page of
 * finished plans, and GetTongKeHoachTiemByCapKhuVuc counts the same set, so a caller pairs them to
 * show a page and its total. GetTongKeHoachTiemByListCoSo and GetTongKeHoachTiemByCoSo share one
 * larger counting query that groups subjects and vaccine names per plan and filters on detail
 * dates; they differ only in how the facility is tested. Dates arrive as dd/mm/yyyy strings, and a
 * null bound drops that side of the range. No state is shared: each call builds its own SQL and
 * parameters.
 */
using System.Linq;
using System.Collections.Generic;
using Model;
using Model.TCMR;
using System;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Dapper;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns one page of plans with done = 1 and is_active = 0 whose facility is among the
        /// cosotiemchung rows with xa_id = khuVucId, optionally only those whose PHANLOAI equals
        /// loaiCoSo, and whose start day lies in the optional date range.
        /// </summary>
        public List<KeHoachTiemObject> GetListKeHoachTiemByCapKhuVuc(string TuNgay, string DenNgay, int pageNumber, int pageSize, int khuVucId, int capId, int loaiCoSo)
        {
            // The join to ke_hoach_tiem_chi_tiet keeps only plans that have at least one active
            // detail row. Every selected column comes from k, so DISTINCT folds a plan with three
            // such rows back into one row. Both date bounds compare TRUNC of the start, so a plan
            // that starts late on the last day is still inside the range. ThoiGian is text to the
            // minute, and the paging wrapper parses it back to order the rows.
            string sql = @"
                            SELECT
                                 DISTINCT
                                  k.KE_HOACH_TIEM_ID KeHoachTiemId,
                                  k.DONE                 AS TrangThai,
                                  k.LOAI_KE_HOACH        AS LOAI_KE_HOACH,
                                  to_char(k.NGAY_BAT_DAU,'dd/mm/yyyy hh24:mi') AS ThoiGian,
                                  k.SO_NGAY_TIEM         AS SoNgayTiem,
                                  k.DIA_DIEM_TIEM DiaDiemTiem,
                                  k.HINH_THUC_TIEM_CHUNG HinhThucTiemChung,
                                  k.CO_SO_ID AS CO_SO_ID 
                                FROM ke_hoach_tiem k
                                JOIN ke_hoach_tiem_chi_tiet kct
                                ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                WHERE k.is_active        = 0
                                AND kct.is_active        = 0
                                AND k.done               = 1
                                AND k.co_so_id      in (SELECT coso_id FROM cosotiemchung cstc WHERE cstc.xa_id = :khuVucId and (:loaiCoSo is null or cstc.PHANLOAI = :loaiCoSo))
                                AND ( :tuNgay1           IS NULL
                                OR TRUNC(k.ngay_bat_dau) >= TRUNC (TO_DATE ( :tuNgay2, 'dd/mm/yyyy')))
                                AND ( :toiNgay1          IS NULL
                                OR TRUNC(k.ngay_bat_dau) <= TRUNC (TO_DATE ( :toiNgay2, 'dd/mm/yyyy')))
                    ";
            // The plans are numbered after DISTINCT, newest start first, and the page holds rows
            // with fromRow < rn <= toRow.
            string sql_paging = "select p.* from (select d.*, ROW_NUMBER() OVER (order by TO_DATE(d.ThoiGian, 'dd/mm/yyyy hh24:mi') DESC, d.KeHoachTiemId DESC) as rn from (" + sql + ") d) p where p.rn > :fromRow and p.rn <= :toRow order by p.rn ";

            // Each date is bound under two names with the same value: the name ending in 1 feeds
            // the IS NULL test and the name ending in 2 feeds TO_DATE. TO_DATE expects dd/mm/yyyy
            // text, and the database raises an error on other formats.
            var parameters = new DynamicParameters();
            parameters.Add("tuNgay1", TuNgay);
            parameters.Add("tuNgay2", TuNgay);
            parameters.Add("toiNgay1", DenNgay);
            parameters.Add("toiNgay2", DenNgay);
            parameters.Add("khuVucId", khuVucId);
            // Any negative loaiCoSo binds null, which makes ':loaiCoSo is null' true, so
            // facilities of every PHANLOAI in that xa_id are included. A value of 0 or more
            // filters on exactly that PHANLOAI.
            if (loaiCoSo >= 0)
            {
                parameters.Add("loaiCoSo", loaiCoSo);
            }
            else
            {
                parameters.Add("loaiCoSo", null);
            }
            // Pages are 1-based, as in the other plan lists.
            parameters.Add("fromRow", (pageNumber - 1) * pageSize);
            // Example: pageNumber 3 and pageSize 20 give fromRow 40 and toRow 60, so rows 41 to 60
            // are returned. pageNumber 0 gives -20 and 0, which selects nothing.
            parameters.Add("toRow", pageNumber * pageSize);
            // The rows come back ordered by rn from the wrapper's final ORDER BY and are
            // materialized into a new list.
            return Query<KeHoachTiemObject>(sql_paging, parameters).ToList();
        }

        /// <summary>
        /// Counts the rows that GetListKeHoachTiemByCapKhuVuc pages through for the same arguments. The
        /// inner query must stay identical to that one, including DISTINCT, or totals and listed
        /// rows drift apart.
        /// </summary>
        public int GetTongKeHoachTiemByCapKhuVuc(string TuNgay, string DenNgay, int khuVucId, int capId, int loaiCoSo)
        {
            // Wraps the list method's inner SELECT, DISTINCT included, in count(*), so the total
            // counts distinct plans rather than detail rows. No row-number window is applied.
            string sql = @" select count(*) from (
                            SELECT
                                 DISTINCT
                                  k.KE_HOACH_TIEM_ID KeHoachTiemId,
                                  k.DONE                 AS TrangThai,
                                  k.LOAI_KE_HOACH        AS LOAI_KE_HOACH,
                                  to_char(k.NGAY_BAT_DAU,'dd/mm/yyyy hh24:mi') AS ThoiGian,
                                  k.SO_NGAY_TIEM         AS SoNgayTiem,
                                  k.DIA_DIEM_TIEM DiaDiemTiem,
                                  k.HINH_THUC_TIEM_CHUNG HinhThucTiemChung,
                                  k.CO_SO_ID AS CO_SO_ID 
                                FROM ke_hoach_tiem k
                                JOIN ke_hoach_tiem_chi_tiet kct
                                ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                WHERE k.is_active        = 0
                                AND kct.is_active        = 0
                                AND k.done               = 1
                                AND k.co_so_id     in (SELECT coso_id FROM cosotiemchung cstc WHERE cstc.xa_id = :khuVucId and (:loaiCoSo is null or cstc.PHANLOAI = :loaiCoSo))
                                AND ( :tuNgay1           IS NULL
                                OR TRUNC(k.ngay_bat_dau) >= TRUNC (TO_DATE ( :tuNgay2, 'dd/mm/yyyy')))
                                AND ( :toiNgay1          IS NULL
                                OR TRUNC(k.ngay_bat_dau) <= TRUNC (TO_DATE ( :toiNgay2, 'dd/mm/yyyy')))
                        )
                    ";

            // Binds the same names and values as the list method. fromRow and toRow are left out
            // because this SQL has no paging binds.
            var parameters = new DynamicParameters();
            parameters.Add("tuNgay1", TuNgay);
            parameters.Add("tuNgay2", TuNgay);
            parameters.Add("toiNgay1", DenNgay);
            parameters.Add("toiNgay2", DenNgay);
            parameters.Add("khuVucId", khuVucId);
            // A negative loaiCoSo drops the PHANLOAI filter here too, so list and total agree for
            // every loaiCoSo value.
            if (loaiCoSo >= 0)
            {
                parameters.Add("loaiCoSo", loaiCoSo);
            }
            else
            {
                parameters.Add("loaiCoSo", null);
            }
            // count(*) without GROUP BY always yields exactly one row, so an empty match returns 0
            // instead of throwing.
            return QueryFirst<int>(sql, parameters);
        }

        /// <summary>
        /// Counts plans held by any facility in CoSoID. Unlike GetTongKeHoachTiemByCapKhuVuc, it
        /// does not require done = 1, and it filters on the detail rows' ngay_du_dinh_tiem rather
        /// than the plan start. A plan therefore counts when any of its active detail rows falls
        /// inside the range.
        /// </summary>
        public int GetTongKeHoachTiemByListCoSo(string TuNgay, string DenNgay, List<CoSoBO> CoSoID)
        {
            // The ids are joined into one comma string here and split back into an array below;
            // only that string array reaches the query.
            string coSoIds = "";
            if (CoSoID != null && CoSoID.Count > 0)
            {
                for (int i = 0; i < CoSoID.Count; i++)
                {
                    // Only the first id gets no leading comma; ids 4, 7 and 9 become "4,7,9".
                    if (i == 0)
                        coSoIds = coSoIds + CoSoID[i].COSO_ID;
                    else
                        coSoIds = coSoIds + "," + CoSoID[i].COSO_ID;
                }
            }
            // The connection is opened and closed explicitly inside using, so it is still disposed
            // if QueryFirst throws.
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // Block k1 yields one row per plan. TONG_DOI_TUONG counts danh_sach_tre_tiem rows
                // whose subject is active in DOI_TUONG_2 or DOI_TUONG_2_COVID; UNION drops rows
                // that are identical in both sources. TONG_DA_TIEM counts those subjects whose
                // thuc_hien_tiem row for the plan has so_mui_da_tiem > 0. The vaccine join
                // multiplies each plan by its distinct vaccine names, and the outer GROUP BY folds
                // them back, so COUNT(*) counts plans. Plans with LOAI_KE_HOACH 3 count only when
                // they have at least one subject.
                string sql = @"SELECT COUNT(*) FROM (SELECT k1.ke_hoach_tiem_id AS KeHoachTiemId,
                                     k1.TRANG_THAI AS TrangThai,
                                     TO_CHAR (k1.NGAY_TIEM, 'dd/mm/yyyy') AS ThoiGian,
                                     k1.SO_NGAY_TIEM AS SoNgayTiem,
                                     k1.LOAI_KE_HOACH AS LoaiKeHoach,
                                     k1.TONG_DOI_TUONG AS TongSoTre,
                                     k1.TONG_DA_TIEM AS SoTreDaTiem,
                                     k1.HINH_THUC_TIEM_CHUNG as HinhThucTiemChung ,
                                     (CASE
                                         WHEN TRUNC (SYSDATE) - TRUNC (k1.NGAY_TIEM + k1.SO_NGAY_TIEM) >= 0
                                         THEN
                                            0
                                         ELSE
                                            1
                                      END)
                                        AS ShowInHenTiem,
                                     LISTAGG (TO_CHAR (vx.ten_vacxin), ', ')
                                        WITHIN GROUP (ORDER BY vx.ten_vacxin)
                                        AS ListVacxinStr
                                FROM (  SELECT /*+ INDEX(k KHT_CO_SO_ID) INDEX(kct KE_HOACH_TIEM_FK) INDEX(tht THT_DOI_TUONG_ID_IDX, THT_KE_HOACH_TIEM_IDX)  */ k.KE_HOACH_TIEM_ID,
                                               k.DONE AS TRANG_THAI,
                                               k.LOAI_KE_HOACH AS LOAI_KE_HOACH,
                                               TRUNC (k.NGAY_BAT_DAU) AS NGAY_TIEM,
                                               k.SO_NGAY_TIEM AS SO_NGAY_TIEM,
                                               k.HINH_THUC_TIEM_CHUNG,
                                               COUNT (dstt.DOI_TUONG_ID) AS TONG_DOI_TUONG,
                                               SUM (CASE WHEN tht.so_mui_da_tiem > 0 THEN 1 ELSE 0 END)
                                                  AS TONG_DA_TIEM
                                          FROM ke_hoach_tiem k
                                               JOIN ke_hoach_tiem_chi_tiet kct
                                                  ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                               LEFT JOIN
                                               ((SELECT dstt1.DOI_TUONG_ID, dstt1.ke_hoach_tiem_chi_tiet_id, dstt1.DA_MOI_TIEM
                                                  FROM danh_sach_tre_tiem dstt1
                                                  join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dstt1.DOI_TUONG_ID and dt.is_active = 0
                                                 WHERE dstt1.is_active = 0)
                                                 UNION
                                                (SELECT dstt2.DOI_TUONG_ID, dstt2.ke_hoach_tiem_chi_tiet_id, dstt2.DA_MOI_TIEM
                                                  FROM danh_sach_tre_tiem dstt2
                                                  join DOI_TUONG_2_COVID dt on dt.DOI_TUONG_2_ID = dstt2.DOI_TUONG_ID and dt.is_active = 0
                                                 WHERE dstt2.is_active = 0) 
                                                 ) dstt
                                                  ON kct.ke_hoach_tiem_chi_tiet_id =
                                                        dstt.ke_hoach_tiem_chi_tiet_id
                                               LEFT JOIN (SELECT *
                                                            FROM thuc_hien_tiem
                                                           WHERE is_active = 0) tht
                                                  ON (    dstt.doi_tuong_id = tht.doi_tuong_id
                                                      AND tht.ke_hoach_tiem_id = k.ke_hoach_tiem_id)
                                         WHERE     k.is_active = 0
                                               AND kct.is_active = 0
                                               AND (   :tuNgay1 IS NULL
                                                    OR kct.ngay_du_dinh_tiem >=
                                                          TRUNC (TO_DATE ( :tuNgay2, 'dd/mm/yyyy')))
                                               AND (   :toiNgay1 IS NULL
                                                    OR kct.ngay_du_dinh_tiem <=
                                                          TRUNC (TO_DATE ( :toiNgay2, 'dd/mm/yyyy')))
                                               AND k.co_so_id in :coso_id
                                      GROUP BY k.KE_HOACH_TIEM_ID,
                                               k.DONE,
                                               k.LOAI_KE_HOACH,
                                               TRUNC (k.NGAY_BAT_DAU),
                                               k.SO_NGAY_TIEM,
                                               k.HINH_THUC_TIEM_CHUNG) k1
                                     LEFT JOIN
                                     (SELECT DISTINCT v.ten_vacxin, kct1.ke_hoach_tiem_id
                                        FROM danh_sach_vacxin_tiem d1
                                             JOIN ke_hoach_tiem_chi_tiet kct1
                                                ON d1.ke_hoach_tiem_chi_tiet_id =
                                                      kct1.ke_hoach_tiem_chi_tiet_id
                                             JOIN vacxin_2 v ON d1.vacxin_id = v.vacxin_id
                                       WHERE d1.is_active = 0 AND kct1.is_active = 0 AND v.is_active = 0)
                                     vx
                                        ON k1.ke_hoach_tiem_id = vx.ke_hoach_tiem_id
                               WHERE    k1.LOAI_KE_HOACH != 3
                                     OR (k1.LOAI_KE_HOACH = 3 AND k1.TONG_DOI_TUONG > 0)
                            GROUP BY k1.ke_hoach_tiem_id,
                                     k1.TRANG_THAI,
                                     k1.NGAY_TIEM,
                                     k1.SO_NGAY_TIEM,
                                     k1.LOAI_KE_HOACH,
                                     k1.TONG_DOI_TUONG,
                                     k1.TONG_DA_TIEM,
                                     k1.HINH_THUC_TIEM_CHUNG
                )";
                // Splitting "4,7,9" gives the strings "4", "7" and "9". For a null or empty
                // CoSoID, the array holds one empty element rather than none.
                string[] coSoIdList = coSoIds.Split(',').ToArray();
                var parameters = new DynamicParameters();
                parameters.Add("tuNgay1", TuNgay);
                parameters.Add("tuNgay2", TuNgay);
                parameters.Add("toiNgay1", DenNgay);
                parameters.Add("toiNgay2", DenNgay);
                // Dapper expands an enumerable parameter used as 'in :coso_id' into one bind per
                // element, so the ids never become part of the SQL text.
                parameters.Add("coso_id", coSoIdList);
                // COUNT(*) over the derived table returns one row even when no plan matches,
                // giving 0.
                var tongSoTiem = connection.QueryFirst<int>(sql, parameters);
                connection.Close();
                return tongSoTiem;
            }
        }

        /// <summary>
        /// Gives the same count as GetTongKeHoachTiemByListCoSo, but for a single facility id.
        /// </summary>
        public int GetTongKeHoachTiemByCoSo(string TuNgay, string DenNgay, decimal CoSoID)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                string sql = @"SELECT COUNT(*) FROM (SELECT k1.ke_hoach_tiem_id AS KeHoachTiemId,
                                     k1.TRANG_THAI AS TrangThai,
                                     TO_CHAR (k1.NGAY_TIEM, 'dd/mm/yyyy') AS ThoiGian,
                                     k1.SO_NGAY_TIEM AS SoNgayTiem,
                                     k1.LOAI_KE_HOACH AS LoaiKeHoach,
                                     k1.TONG_DOI_TUONG AS TongSoTre,
                                     k1.TONG_DA_TIEM AS SoTreDaTiem,
                                     k1.HINH_THUC_TIEM_CHUNG as HinhThucTiemChung ,
                                     (CASE
                                         WHEN TRUNC (SYSDATE) - TRUNC (k1.NGAY_TIEM + k1.SO_NGAY_TIEM) >= 0
                                         THEN
                                            0
                                         ELSE
                                            1
                                      END)
                                        AS ShowInHenTiem,
                                     LISTAGG (TO_CHAR (vx.ten_vacxin), ', ')
                                        WITHIN GROUP (ORDER BY vx.ten_vacxin)
                                        AS ListVacxinStr
                                FROM (  SELECT /*+ INDEX(k KHT_CO_SO_ID) INDEX(kct KE_HOACH_TIEM_FK) INDEX(tht THT_DOI_TUONG_ID_IDX, THT_KE_HOACH_TIEM_IDX)  */ k.KE_HOACH_TIEM_ID,
                                               k.DONE AS TRANG_THAI,
                                               k.LOAI_KE_HOACH AS LOAI_KE_HOACH,
                                               TRUNC (k.NGAY_BAT_DAU) AS NGAY_TIEM,
                                               k.SO_NGAY_TIEM AS SO_NGAY_TIEM,
                                               k.HINH_THUC_TIEM_CHUNG,
                                               COUNT (dstt.DOI_TUONG_ID) AS TONG_DOI_TUONG,
                                               SUM (CASE WHEN tht.so_mui_da_tiem > 0 THEN 1 ELSE 0 END)
                                                  AS TONG_DA_TIEM
                                          FROM ke_hoach_tiem k
                                               JOIN ke_hoach_tiem_chi_tiet kct
                                                  ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                               LEFT JOIN
                                               ((SELECT dstt1.DOI_TUONG_ID, dstt1.ke_hoach_tiem_chi_tiet_id, dstt1.DA_MOI_TIEM
                                                  FROM danh_sach_tre_tiem dstt1
                                                  join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dstt1.DOI_TUONG_ID and dt.is_active = 0
                                                 WHERE dstt1.is_active = 0)
                                                 UNION
                                                (SELECT dstt2.DOI_TUONG_ID, dstt2.ke_hoach_tiem_chi_tiet_id, dstt2.DA_MOI_TIEM
                                                  FROM danh_sach_tre_tiem dstt2
                                                  join DOI_TUONG_2_COVID dt on dt.DOI_TUONG_2_ID = dstt2.DOI_TUONG_ID and dt.is_active = 0
                                                 WHERE dstt2.is_active = 0) 
                                                 ) dstt
                                                  ON kct.ke_hoach_tiem_chi_tiet_id =
                                                        dstt.ke_hoach_tiem_chi_tiet_id
                                               LEFT JOIN (SELECT *
                                                            FROM thuc_hien_tiem
                                                           WHERE is_active = 0) tht
                                                  ON (    dstt.doi_tuong_id = tht.doi_tuong_id
                                                      AND tht.ke_hoach_tiem_id = k.ke_hoach_tiem_id)
                                         WHERE     k.is_active = 0
                                               AND kct.is_active = 0
                                               AND (   :tuNgay1 IS NULL
                                                    OR kct.ngay_du_dinh_tiem >=
                                                          TRUNC (TO_DATE ( :tuNgay2, 'dd/mm/yyyy')))
                                               AND (   :toiNgay1 IS NULL
                                                    OR kct.ngay_du_dinh_tiem <=
                                                          TRUNC (TO_DATE ( :toiNgay2, 'dd/mm/yyyy')))
                                               AND k.co_so_id = :coso_id
                                      GROUP BY k.KE_HOACH_TIEM_ID,
                                               k.DONE,
                                               k.LOAI_KE_HOACH,
                                               TRUNC (k.NGAY_BAT_DAU),
                                               k.SO_NGAY_TIEM,
                                               k.HINH_THUC_TIEM_CHUNG) k1
                                     LEFT JOIN
                                     (SELECT DISTINCT v.ten_vacxin, kct1.ke_hoach_tiem_id
                                        FROM danh_sach_vacxin_tiem d1
                                             JOIN ke_hoach_tiem_chi_tiet kct1
                                                ON d1.ke_hoach_tiem_chi_tiet_id =
                                                      kct1.ke_hoach_tiem_chi_tiet_id
                                             JOIN vacxin_2 v ON d1.vacxin_id = v.vacxin_id
                                       WHERE d1.is_active = 0 AND kct1.is_active = 0 AND v.is_active = 0)
                                     vx
                                        ON k1.ke_hoach_tiem_id = vx.ke_hoach_tiem_id
                               WHERE    k1.LOAI_KE_HOACH != 3
                                     OR (k1.LOAI_KE_HOACH = 3 AND k1.TONG_DOI_TUONG > 0)
                            GROUP BY k1.ke_hoach_tiem_id,
                                     k1.TRANG_THAI,
                                     k1.NGAY_TIEM,
                                     k1.SO_NGAY_TIEM,
                                     k1.LOAI_KE_HOACH,
                                     k1.TONG_DOI_TUONG,
                                     k1.TONG_DA_TIEM,
                                     k1.HINH_THUC_TIEM_CHUNG
                )";
                var parameters = new DynamicParameters();
                parameters.Add("tuNgay1", TuNgay);
                parameters.Add("tuNgay2", TuNgay);
                parameters.Add("toiNgay1", DenNgay);
                parameters.Add("toiNgay2", DenNgay);
                // The decimal id is bound directly as a single value, with no string join and
                // split.
                parameters.Add("coso_id", CoSoID);
                // As in the list variant, the single COUNT(*) row makes the result 0 when this
                // facility has no matching plan.
                var tongSoTiem = connection.QueryFirst<int>(sql, parameters);
                connection.Close();
                return tongSoTiem;
            }
        }
    }
}
