/*
 * Reads vaccination plans from Oracle through Dapper, either as paged or full lists with per-plan
 * counts and vaccine names, or as the start dates of one person's open plans at a facility. The
 * three list methods run nearly the same ranked SQL and differ only in how they filter by
 * facility, whether a date range and paging apply, and whether people from the COVID person table
 * are counted. Each method opens its own connection from GetDbConnection, binds values with
 * DynamicParameters, buffers the rows into KeHoachTiemObject or DateTime results and closes the
 * connection before returning. The methods share no state beyond that inherited connection
 * factory, so they can be called in any order.
 */
using System.Collections.Generic;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using MongoDB.Bson;
using System;
using System.Data;
using Dapper;
using System.Linq;
using Model.TCMR;
using NiisCore;
using AutoMapper;
using DAL;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns one page of plans for every facility in CoSoID, newest start date first, with
        /// target, vaccinated and newly-vaccinated counts and a comma-joined list of vaccine names
        /// per plan. TuNgay and DenNgay are "dd/mm/yyyy" strings and either may be null to leave
        /// that end of the range open.
        /// </summary>
        public List<KeHoachTiemObject> GetListKeHoachTiemByListCoSo(string TuNgay, string DenNgay, List<CoSoBO> CoSoID, int pageNumber, int pageSize)
        {
            // Facility ids are joined into a comma list here and split back into an array below,
            // so Dapper receives a string array for the IN list. For ids 5, 12 and 40 this builds
            // "5,12,40".
            var tempCoso = "";
            // With a null or empty list the string stays empty, and the Split below still yields a
            // one-element array, so the IN list is never empty.
            if (CoSoID != null && CoSoID.Count > 0)
            {
                // Walks the list in order and keeps duplicates. A repeated id only repeats a value
                // in the IN list, which does not change which plans match.
                for (int i = 0; i < CoSoID.Count; i++)
                {
                    // The first id is written bare and every later one gets a leading comma, so
                    // the string never starts or ends with a comma.
                    if (i == 0)
                    {
                        // For a one-element list holding id 5, the loop stops here and tempCoso is
                        // "5".
                        tempCoso += CoSoID[i].COSO_ID.ToString();
                    }
                    else
                    {
                        // A second id 12 turns "5" into "5,12", and a third id 40 makes it
                        // "5,12,40".
                        tempCoso += "," + CoSoID[i].COSO_ID.ToString();
                    }
                }

            }


            // The using block disposes the connection when the method leaves, including when Query
            // throws. In that case the explicit Close further down is skipped.
            using (IDbConnection conn = GetDbConnection())
            {
                // The connection is opened before the SQL text is built, so it stays open while
                // the strings are assembled and the query runs.
                conn.Open();

                // The inner query counts people per plan, merging the regular person table and the
                // COVID person table with UNION, which drops a row appearing in both. The LEFT
                // JOINs keep plans that have no people yet, so their counts come out as 0.
                string sqlKeHoachTiem = "SELECT k1.ke_hoach_tiem_id AS KeHoachTiemId,\r\n                                     k1.TRANG_THAI AS TrangThai,\r\n                                     TO_CHAR (k1.NGAY_TIEM, 'dd/mm/yyyy') AS ThoiGian,\r\n                                     k1.SO_NGAY_TIEM AS SoNgayTiem,\r\n                                     k1.LOAI_KE_HOACH AS LoaiKeHoach,\r\n                                     k1.TONG_DOI_TUONG AS TongSoTre,\r\n                                     k1.TONG_DA_TIEM AS SoTreDaTiem,\r\n                                     k1.DA_MOI_TIEM DaMoiTiem,\r\n                                     k1.HINH_THUC_TIEM_CHUNG as HinhThucTiemChung, \r\n                                     (CASE\r\n                                         WHEN TRUNC (SYSDATE) - TRUNC (k1.NGAY_TIEM + k1.SO_NGAY_TIEM) >= 0\r\n                                         THEN\r\n                                            0\r\n                                         ELSE\r\n                                            1\r\n                                      END)\r\n                                        AS ShowInHenTiem,\r\n                                     k1.DIA_DIEM_TIEM as DiaDiemTiem,\r\n                                     LISTAGG (TO_CHAR (vx.ten_vacxin), ', ')\r\n                                        WITHIN GROUP (ORDER BY vx.ten_vacxin)\r\n                                        AS ListVacxinStr,\r\n                                     ROW_NUMBER() OVER (order by k1.NGAY_TIEM DESC) as rn\r\n                                FROM (  SELECT /*+ INDEX(k KHT_CO_SO_ID) INDEX(kct KE_HOACH_TIEM_FK) INDEX(tht THT_DOI_TUONG_ID_IDX, THT_KE_HOACH_TIEM_IDX)  */ k.KE_HOACH_TIEM_ID,\r\n                                               k.DONE AS TRANG_THAI,\r\n                                               k.LOAI_KE_HOACH AS LOAI_KE_HOACH,\r\n                                               TRUNC (k.NGAY_BAT_DAU) AS NGAY_TIEM,\r\n                                               k.SO_NGAY_TIEM AS SO_NGAY_TIEM,\r\n                                               k.DIA_DIEM_TIEM,\r\n                                               k.HINH_THUC_TIEM_CHUNG,\r\n                                               SUM (CASE WHEN dstt.DA_MOI_TIEM = 1 THEN 1 ELSE 0 END) DA_MOI_TIEM,\r\n                                               COUNT (dstt.DOI_TUONG_ID) AS TONG_DOI_TUONG,\r\n                                               SUM (CASE WHEN tht.so_mui_da_tiem > 0 THEN 1 ELSE 0 END)\r\n                                                  AS TONG_DA_TIEM\r\n                                          FROM ke_hoach_tiem k\r\n                                               JOIN ke_hoach_tiem_chi_tiet kct\r\n                                                  ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id\r\n                                               LEFT JOIN\r\n                                               ((SELECT dstt1.DOI_TUONG_ID, dstt1.ke_hoach_tiem_chi_tiet_id, dstt1.DA_MOI_TIEM\r\n                                                  FROM danh_sach_tre_tiem dstt1\r\n                                                  join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dstt1.DOI_TUONG_ID and dt.is_active = 0\r\n                                                 WHERE dstt1.is_active = 0)\r\n                                                 UNION\r\n                                                (SELECT dstt2.DOI_TUONG_ID, dstt2.ke_hoach_tiem_chi_tiet_id, dstt2.DA_MOI_TIEM\r\n                                                  FROM danh_sach_tre_tiem dstt2\r\n                                                  join DOI_TUONG_2_COVID dt on dt.DOI_TUONG_2_ID = dstt2.DOI_TUONG_ID and dt.is_active = 0\r\n                                                 WHERE dstt2.is_active = 0) \r\n                                                 ) dstt\r\n                                                  ON kct.ke_hoach_tiem_chi_tiet_id =\r\n                                                        dstt.ke_hoach_tiem_chi_tiet_id\r\n                                               LEFT JOIN (SELECT *\r\n                                                            FROM thuc_hien_tiem\r\n                                                           WHERE is_active = 0) tht\r\n                                                  ON (    dstt.doi_tuong_id = tht.doi_tuong_id\r\n                                                      AND tht.ke_hoach_tiem_id = k.ke_hoach_tiem_id)\r\n                                         WHERE     k.is_active = 0\r\n                                               AND kct.is_active = 0\r\n                                               AND (   :tuNgay1 IS NULL\r\n                                                    OR trunc(k.ngay_bat_dau) >=\r\n                                                          TRUNC (TO_DATE ( :tuNgay2, 'dd/mm/yyyy')))\r\n                                               AND (   :toiNgay1 IS NULL\r\n                                                    OR trunc(k.ngay_bat_dau) <=\r\n                                                          TRUNC (TO_DATE ( :toiNgay2, 'dd/mm/yyyy')))\r\n                                               AND k.co_so_id in  :coso_id\r\n                                      GROUP BY k.KE_HOACH_TIEM_ID,\r\n                                               k.DONE,\r\n                                               k.LOAI_KE_HOACH,\r\n                                               TRUNC (k.NGAY_BAT_DAU),\r\n                                               k.SO_NGAY_TIEM, k.DIA_DIEM_TIEM, k.HINH_THUC_TIEM_CHUNG ) k1\r\n                                     LEFT JOIN\r\n                                     (SELECT DISTINCT v.ten_vacxin, kct1.ke_hoach_tiem_id\r\n                                        FROM danh_sach_vacxin_tiem d1\r\n                                             JOIN ke_hoach_tiem_chi_tiet kct1\r\n                                                ON d1.ke_hoach_tiem_chi_tiet_id = kct1.ke_hoach_tiem_chi_tiet_id\r\n                                                JOIN DANH_SACH_TRE_TIEM dstt ON dstt.IS_ACTIVE = 0 and dstt.KE_HOACH_TIEM_CHI_TIET_ID = kct1.KE_HOACH_TIEM_CHI_TIET_ID\r\n                                             JOIN vacxin_2 v ON d1.vacxin_id = v.vacxin_id\r\n                                       WHERE d1.is_active = 0 AND kct1.is_active = 0 AND v.is_active = 0)\r\n                                     vx\r\n                                        ON k1.ke_hoach_tiem_id = vx.ke_hoach_tiem_id\r\n                               WHERE    k1.LOAI_KE_HOACH != 3\r\n                                     OR (k1.LOAI_KE_HOACH = 3 AND k1.TONG_DOI_TUONG > 0)\r\n                            GROUP BY k1.ke_hoach_tiem_id,\r\n                                     k1.TRANG_THAI,\r\n                                     k1.NGAY_TIEM,\r\n                                     k1.SO_NGAY_TIEM,\r\n                                     k1.DIA_DIEM_TIEM,\r\n                                     k1.LOAI_KE_HOACH,\r\n                                     k1.TONG_DOI_TUONG,\r\n                                     k1.TONG_DA_TIEM, k1.DA_MOI_TIEM, k1.HINH_THUC_TIEM_CHUNG ";

                // Paging wraps the ranked query because rn is assigned before filtering. The page
                // holds rows with fromRow < rn <= toRow.
                string sql = "select p.* from (" + sqlKeHoachTiem + ") p where p.rn > :fromRow and p.rn <= :toRow order by p.rn ";
                // "5,12,40" splits back into three strings. An empty tempCoso splits into one
                // empty string, and Oracle treats an empty string as NULL, so k.co_so_id in (NULL)
                // matches nothing and the page comes back empty. The ids go over as text, and
                // Oracle converts them to compare with co_so_id.
                string[] listCoSoNew = tempCoso.Split(',').ToArray();

                // A new parameter set is built on every call, so no values carry over between
                // requests.
                Dapper.DynamicParameters dyParam = new Dapper.DynamicParameters();
                // tuNgay1 and tuNgay2 carry the same value. The first feeds the IS NULL test and
                // the second feeds TO_DATE, so a null TuNgay skips the lower-bound check instead
                // of passing NULL to TO_DATE.
                dyParam.Add("tuNgay1", TuNgay);
                dyParam.Add("tuNgay2", TuNgay);
                // The upper bound follows the same two-name pattern. Both sides are truncated to
                // the day and compared with <=, so a plan starting at any hour on the DenNgay day
                // is included.
                dyParam.Add("toiNgay1", DenNgay);
                dyParam.Add("toiNgay2", DenNgay);
                // Dapper expands an array parameter into a parenthesised list, one bind per
                // element. That is why the SQL writes "in :coso_id" without brackets.
                dyParam.Add("coso_id", listCoSoNew);
                // Pages are 1-based. pageNumber 2 with pageSize 20 gives fromRow 20 and toRow 40,
                // which selects ranks 21 to 40. A pageNumber of 0 or less, or a pageSize of 0,
                // returns no rows.
                dyParam.Add("fromRow", (pageNumber - 1) * pageSize);
                // toRow is inclusive and fromRow is exclusive, so consecutive pages neither
                // overlap nor skip a rank. ROW_NUMBER orders only by start day, so the order among
                // plans starting on the same day is not fixed by the query, and such plans may
                // fall on either side of a page boundary.
                dyParam.Add("toRow", pageNumber * pageSize);
                // Query buffers the rows by default, so the results are already read before the
                // connection is closed below.
                var dem = conn.Query<KeHoachTiemObject>(sql, dyParam);

                // Close runs only on the success path. The enclosing using disposes the connection
                // as well.
                conn.Close();

                // ToList copies the buffered rows into a List. When no plan matches, the result is
                // an empty list, never null.
                return dem.ToList();
            }
        }


        /// <summary>
        /// Returns the start dates of open plans at one facility that list the person whose code is
        /// MaDoiTuong, newest first. An empty list means the person is in no open plan there.
        /// </summary>
        public List<DateTime> CheckKeHoachTiemByMadoiTuong(int? CoSoID, decimal MaDoiTuong)
        {
            // Opens a separate short-lived connection for this check, disposed when the using
            // block ends.
            using (IDbConnection conn = GetDbConnection())
            {
                // The connection is opened before the query is prepared and stays open only until
                // the Close below.
                conn.Open();

                // Only plans with DONE = 0 are considered, and only list entries whose TRANG_THAI
                // is 0 or null. NVL makes a null status count the same as 0.
                string sqlKeHoachTiem = @"SELECT kht.NGAY_BAT_DAU
                FROM KE_HOACH_TIEM kht
                    INNER JOIN KE_HOACH_TIEM_CHI_TIET khct
                     ON kht.KE_HOACH_TIEM_ID = khct.KE_HOACH_TIEM_ID
                   INNER JOIN DANH_SACH_TRE_TIEM dstt
                  ON khct.KE_HOACH_TIEM_CHI_TIET_ID =
                dstt.KE_HOACH_TIEM_CHI_TIET_ID
                 INNER  JOIN DOI_TUONG_2 dt2
                  ON dstt.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID
                WHERE  dt2.IS_ACTIVE = 0
                    AND kht.CO_SO_ID = :CO_SO_ID
                AND kht.IS_ACTIVE = 0
                AND khct.IS_ACTIVE = 0
                AND dstt.IS_ACTIVE = 0
                AND kht.DONE = 0
                AND dt2.MA_DOI_TUONG =:MaDoiTuong AND NVL (dstt.TRANG_THAI, 0)  = 0
                ORDER BY kht.NGAY_BAT_DAU DESC";

                // Only two values are bound here: the facility and the person's code. No date
                // range or paging applies.
                Dapper.DynamicParameters dyParam = new Dapper.DynamicParameters();
                // A null CoSoID binds NULL, and "= NULL" is never true in SQL, so the result is
                // then always empty.
                dyParam.Add("CO_SO_ID", CoSoID);
                // The code is bound as text, so Oracle compares it against MA_DOI_TUONG as a
                // string.
                dyParam.Add("MaDoiTuong", MaDoiTuong.ToString());

                // Query<DateTime> maps the single NGAY_BAT_DAU column to each element. The query
                // has no DISTINCT, so a plan yields one date for each matching list entry. A
                // person listed under two detail rows of the same plan therefore gives that plan's
                // date twice.
                var dem = conn.Query<DateTime>(sqlKeHoachTiem, dyParam);

                // The rows are already buffered, so closing here does not lose results.
                conn.Close();

                // Callers can test Count > 0 to see whether the person is already in an open plan
                // at that facility, and take the first element as the latest start date.
                return dem.ToList();
            }
        }

        /// <summary>
        /// Returns every plan of one facility with the same columns as the paged lists, but unpaged
        /// and without a date filter. Only the regular person table is counted, so COVID-table
        /// people add nothing to TongSoTre here.
        /// </summary>
        public List<KeHoachTiemObject> GetListKeHoachTiemDiaPhuong(int? CoSoID)
        {


            // One connection per call, disposed by the using block.
            using (IDbConnection conn = GetDbConnection())
            {
                // The connection is opened before the SQL text is built and stays open until the
                // Close below.
                conn.Open();

                // Apart from that and the single-facility filter, the columns, the LOAI_KE_HOACH 3
                // rule and the ShowInHenTiem rule match the multi-facility query. A change to one
                // copy has to be repeated in the others.
                string sqlKeHoachTiem = "SELECT k1.ke_hoach_tiem_id AS KeHoachTiemId,\r\n                                     k1.TRANG_THAI AS TrangThai,\r\n                                     TO_CHAR (k1.NGAY_TIEM, 'dd/mm/yyyy') AS ThoiGian,\r\n                                     k1.SO_NGAY_TIEM AS SoNgayTiem,\r\n                                     k1.LOAI_KE_HOACH AS LoaiKeHoach,\r\n                                     k1.TONG_DOI_TUONG AS TongSoTre,\r\n                                     k1.TONG_DA_TIEM AS SoTreDaTiem,\r\n                                     k1.DA_MOI_TIEM DaMoiTiem,\r\n                                     k1.HINH_THUC_TIEM_CHUNG as HinhThucTiemChung, \r\n                                     (CASE\r\n                                         WHEN TRUNC (SYSDATE) - TRUNC (k1.NGAY_TIEM + k1.SO_NGAY_TIEM) >= 0\r\n                                         THEN\r\n                                            0\r\n                                         ELSE\r\n                                            1\r\n                                      END)\r\n                                        AS ShowInHenTiem,\r\n                                     k1.DIA_DIEM_TIEM as DiaDiemTiem,\r\n                                     LISTAGG (TO_CHAR (vx.ten_vacxin), ', ')\r\n                                        WITHIN GROUP (ORDER BY vx.ten_vacxin)\r\n                                        AS ListVacxinStr,\r\n                                     ROW_NUMBER() OVER (order by k1.NGAY_TIEM DESC) as rn\r\n                                FROM (  SELECT /*+ INDEX(k KHT_CO_SO_ID) INDEX(kct KE_HOACH_TIEM_FK) INDEX(tht THT_DOI_TUONG_ID_IDX, THT_KE_HOACH_TIEM_IDX)  */ k.KE_HOACH_TIEM_ID,\r\n                                               k.DONE AS TRANG_THAI,\r\n                                               k.LOAI_KE_HOACH AS LOAI_KE_HOACH,\r\n                                               TRUNC (k.NGAY_BAT_DAU) AS NGAY_TIEM,\r\n                                               k.SO_NGAY_TIEM AS SO_NGAY_TIEM,\r\n                                               k.DIA_DIEM_TIEM,\r\n                                               k.HINH_THUC_TIEM_CHUNG,\r\n                                               SUM (CASE WHEN dstt.DA_MOI_TIEM = 1 THEN 1 ELSE 0 END) DA_MOI_TIEM,\r\n                                               COUNT (dstt.DOI_TUONG_ID) AS TONG_DOI_TUONG,\r\n                                               SUM (CASE WHEN tht.so_mui_da_tiem > 0 THEN 1 ELSE 0 END)\r\n                                                  AS TONG_DA_TIEM\r\n                                          FROM ke_hoach_tiem k\r\n                                               JOIN ke_hoach_tiem_chi_tiet kct\r\n                                                  ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id\r\n                                               LEFT JOIN\r\n                                               (SELECT dstt1.DOI_TUONG_ID, dstt1.ke_hoach_tiem_chi_tiet_id, dstt1.DA_MOI_TIEM\r\n                                                  FROM danh_sach_tre_tiem dstt1\r\n                                                  join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dstt1.DOI_TUONG_ID and dt.is_active = 0\r\n                                                 WHERE dstt1.is_active = 0) dstt\r\n                                                  ON kct.ke_hoach_tiem_chi_tiet_id =\r\n                                                        dstt.ke_hoach_tiem_chi_tiet_id\r\n                                               LEFT JOIN (SELECT *\r\n                                                            FROM thuc_hien_tiem\r\n                                                           WHERE is_active = 0) tht\r\n                                                  ON (    dstt.doi_tuong_id = tht.doi_tuong_id\r\n                                                      AND tht.ke_hoach_tiem_id = k.ke_hoach_tiem_id)\r\n                                         WHERE     k.is_active = 0\r\n                                               AND kct.is_active = 0\r\n                                               AND k.co_so_id = :coso_id\r\n                                      GROUP BY k.KE_HOACH_TIEM_ID,\r\n                                               k.DONE,\r\n                                               k.LOAI_KE_HOACH,\r\n                                               TRUNC (k.NGAY_BAT_DAU),\r\n                                               k.SO_NGAY_TIEM, k.DIA_DIEM_TIEM, k.HINH_THUC_TIEM_CHUNG ) k1\r\n                                     LEFT JOIN\r\n                                     (SELECT DISTINCT v.ten_vacxin, kct1.ke_hoach_tiem_id\r\n                                        FROM danh_sach_vacxin_tiem d1\r\n                                             JOIN ke_hoach_tiem_chi_tiet kct1\r\n                                                ON d1.ke_hoach_tiem_chi_tiet_id = kct1.ke_hoach_tiem_chi_tiet_id\r\n                                                JOIN DANH_SACH_TRE_TIEM dstt ON dstt.IS_ACTIVE = 0 and dstt.KE_HOACH_TIEM_CHI_TIET_ID = kct1.KE_HOACH_TIEM_CHI_TIET_ID\r\n                                             JOIN vacxin_2 v ON d1.vacxin_id = v.vacxin_id\r\n                                       WHERE d1.is_active = 0 AND kct1.is_active = 0 AND v.is_active = 0)\r\n                                     vx\r\n                                        ON k1.ke_hoach_tiem_id = vx.ke_hoach_tiem_id\r\n                               WHERE    k1.LOAI_KE_HOACH != 3\r\n                                     OR (k1.LOAI_KE_HOACH = 3 AND k1.TONG_DOI_TUONG > 0)\r\n                            GROUP BY k1.ke_hoach_tiem_id,\r\n                                     k1.TRANG_THAI,\r\n                                     k1.NGAY_TIEM,\r\n                                     k1.SO_NGAY_TIEM,\r\n                                     k1.DIA_DIEM_TIEM,\r\n                                     k1.LOAI_KE_HOACH,\r\n                                     k1.TONG_DOI_TUONG,\r\n                                     k1.TONG_DA_TIEM, k1.DA_MOI_TIEM, k1.HINH_THUC_TIEM_CHUNG ";

                // rn is still computed, so ordering by it gives newest start date first. A null
                // CoSoID yields no rows.
                string sql = "select p.* from (" + sqlKeHoachTiem + ") p order by p.rn ";

                // Only coso_id is bound because this SQL has no date placeholders and no fromRow
                // or toRow.
                Dapper.DynamicParameters dyParam = new Dapper.DynamicParameters();
                // CoSoID is a nullable int here, while the other list methods take a decimal or a
                // list of facility objects. Its value is compared directly with co_so_id.
                dyParam.Add("coso_id", CoSoID);
                // Without paging, the whole result for the facility is buffered in memory at once,
                // so its size grows with the number of plans the facility has.
                var dem = conn.Query<KeHoachTiemObject>(sql, dyParam);

                // Close runs only on the success path. The using block still disposes the
                // connection if Query throws.
                conn.Close();

                // Returns an empty list, not null, when the facility has no qualifying plans.
                return dem.ToList();
            }
        }

        /// <summary>
        /// Returns one page of plans for a single facility that start between TuNgay and DenNgay
        /// (dd/mm/yyyy; a null bound is open), newest start date first. Only the regular person
        /// table is counted.
        /// </summary>
        public List<KeHoachTiemObject> GetListKeHoachTiem(string TuNgay, string DenNgay,decimal CoSoID, int pageNumber, int pageSize)
        {


            // Each call gets its own connection from GetDbConnection, disposed when the using
            // block ends.
            using (IDbConnection conn = GetDbConnection())
            {
                // The connection is opened before the SQL is built and stays open until the Close
                // below.
                conn.Open();

                // TONG_DOI_TUONG counts joined rows, not distinct people. A person listed under
                // two detail rows of one plan adds 2, and each extra active THUC_HIEN_TIEM row for
                // that person and plan adds another. TONG_DA_TIEM counts joined rows whose
                // so_mui_da_tiem is above 0. Vaccine names come from detail rows that have at
                // least one active list entry, with duplicates removed per plan and then sorted by
                // LISTAGG. A plan with no such vaccine gets a null ListVacxinStr.
                string sqlKeHoachTiem = "SELECT k1.ke_hoach_tiem_id AS KeHoachTiemId,\r\n                                     k1.TRANG_THAI AS TrangThai,\r\n                                     TO_CHAR (k1.NGAY_TIEM, 'dd/mm/yyyy') AS ThoiGian,\r\n                                     k1.SO_NGAY_TIEM AS SoNgayTiem,\r\n                                     k1.LOAI_KE_HOACH AS LoaiKeHoach,\r\n                                     k1.TONG_DOI_TUONG AS TongSoTre,\r\n                                     k1.TONG_DA_TIEM AS SoTreDaTiem,\r\n                                     k1.DA_MOI_TIEM DaMoiTiem,\r\n                                     k1.HINH_THUC_TIEM_CHUNG as HinhThucTiemChung, \r\n                                     (CASE\r\n                                         WHEN TRUNC (SYSDATE) - TRUNC (k1.NGAY_TIEM + k1.SO_NGAY_TIEM) >= 0\r\n                                         THEN\r\n                                            0\r\n                                         ELSE\r\n                                            1\r\n                                      END)\r\n                                        AS ShowInHenTiem,\r\n                                     k1.DIA_DIEM_TIEM as DiaDiemTiem,\r\n                                     LISTAGG (TO_CHAR (vx.ten_vacxin), ', ')\r\n                                        WITHIN GROUP (ORDER BY vx.ten_vacxin)\r\n                                        AS ListVacxinStr,\r\n                                     ROW_NUMBER() OVER (order by k1.NGAY_TIEM DESC) as rn\r\n                                FROM (  SELECT /*+ INDEX(k KHT_CO_SO_ID) INDEX(kct KE_HOACH_TIEM_FK) INDEX(tht THT_DOI_TUONG_ID_IDX, THT_KE_HOACH_TIEM_IDX)  */ k.KE_HOACH_TIEM_ID,\r\n                                               k.DONE AS TRANG_THAI,\r\n                                               k.LOAI_KE_HOACH AS LOAI_KE_HOACH,\r\n                                               TRUNC (k.NGAY_BAT_DAU) AS NGAY_TIEM,\r\n                                               k.SO_NGAY_TIEM AS SO_NGAY_TIEM,\r\n                                               k.DIA_DIEM_TIEM,\r\n                                               k.HINH_THUC_TIEM_CHUNG,\r\n                                               SUM (CASE WHEN dstt.DA_MOI_TIEM = 1 THEN 1 ELSE 0 END) DA_MOI_TIEM,\r\n                                               COUNT (dstt.DOI_TUONG_ID) AS TONG_DOI_TUONG,\r\n                                               SUM (CASE WHEN tht.so_mui_da_tiem > 0 THEN 1 ELSE 0 END)\r\n                                                  AS TONG_DA_TIEM\r\n                                          FROM ke_hoach_tiem k\r\n                                               JOIN ke_hoach_tiem_chi_tiet kct\r\n                                                  ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id\r\n                                               LEFT JOIN\r\n                                               (SELECT dstt1.DOI_TUONG_ID, dstt1.ke_hoach_tiem_chi_tiet_id, dstt1.DA_MOI_TIEM\r\n                                                  FROM danh_sach_tre_tiem dstt1\r\n                                                  join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dstt1.DOI_TUONG_ID and dt.is_active = 0\r\n                                                 WHERE dstt1.is_active = 0) dstt\r\n                                                  ON kct.ke_hoach_tiem_chi_tiet_id =\r\n                                                        dstt.ke_hoach_tiem_chi_tiet_id\r\n                                               LEFT JOIN (SELECT *\r\n                                                            FROM thuc_hien_tiem\r\n                                                           WHERE is_active = 0) tht\r\n                                                  ON (    dstt.doi_tuong_id = tht.doi_tuong_id\r\n                                                      AND tht.ke_hoach_tiem_id = k.ke_hoach_tiem_id)\r\n                                         WHERE     k.is_active = 0\r\n                                               AND kct.is_active = 0\r\n                                               AND (   :tuNgay1 IS NULL\r\n                                                    OR trunc(k.ngay_bat_dau) >=\r\n                                                          TRUNC (TO_DATE ( :tuNgay2, 'dd/mm/yyyy')))\r\n                                               AND (   :toiNgay1 IS NULL\r\n                                                    OR trunc(k.ngay_bat_dau) <=\r\n                                                          TRUNC (TO_DATE ( :toiNgay2, 'dd/mm/yyyy')))\r\n                                               AND k.co_so_id = :coso_id\r\n                                      GROUP BY k.KE_HOACH_TIEM_ID,\r\n                                               k.DONE,\r\n                                               k.LOAI_KE_HOACH,\r\n                                               TRUNC (k.NGAY_BAT_DAU),\r\n                                               k.SO_NGAY_TIEM, k.DIA_DIEM_TIEM, k.HINH_THUC_TIEM_CHUNG ) k1\r\n                                     LEFT JOIN\r\n                                     (SELECT DISTINCT v.ten_vacxin, kct1.ke_hoach_tiem_id\r\n                                        FROM danh_sach_vacxin_tiem d1\r\n                                             JOIN ke_hoach_tiem_chi_tiet kct1\r\n                                                ON d1.ke_hoach_tiem_chi_tiet_id = kct1.ke_hoach_tiem_chi_tiet_id\r\n                                                JOIN DANH_SACH_TRE_TIEM dstt ON dstt.IS_ACTIVE = 0 and dstt.KE_HOACH_TIEM_CHI_TIET_ID = kct1.KE_HOACH_TIEM_CHI_TIET_ID\r\n                                             JOIN vacxin_2 v ON d1.vacxin_id = v.vacxin_id\r\n                                       WHERE d1.is_active = 0 AND kct1.is_active = 0 AND v.is_active = 0)\r\n                                     vx\r\n                                        ON k1.ke_hoach_tiem_id = vx.ke_hoach_tiem_id\r\n                               WHERE    k1.LOAI_KE_HOACH != 3\r\n                                     OR (k1.LOAI_KE_HOACH = 3 AND k1.TONG_DOI_TUONG > 0)\r\n                            GROUP BY k1.ke_hoach_tiem_id,\r\n                                     k1.TRANG_THAI,\r\n                                     k1.NGAY_TIEM,\r\n                                     k1.SO_NGAY_TIEM,\r\n                                     k1.DIA_DIEM_TIEM,\r\n                                     k1.LOAI_KE_HOACH,\r\n                                     k1.TONG_DOI_TUONG,\r\n                                     k1.TONG_DA_TIEM, k1.DA_MOI_TIEM, k1.HINH_THUC_TIEM_CHUNG ";

                // The bounds work as in the multi-facility list: page n of size s covers ranks
                // (n-1)*s+1 to n*s.
                string sql = "select p.* from (" + sqlKeHoachTiem + ") p where p.rn > :fromRow and p.rn <= :toRow order by p.rn ";

                // A fresh parameter set is created for each call.
                Dapper.DynamicParameters dyParam = new Dapper.DynamicParameters();
                // The same TuNgay value goes under both names. tuNgay1 drives the IS NULL switch
                // and tuNgay2 is parsed with the dd/mm/yyyy mask.
                dyParam.Add("tuNgay1", TuNgay);
                dyParam.Add("tuNgay2", TuNgay);
                // DenNgay is bound the same way. A null DenNgay leaves the range open-ended toward
                // later dates.
                dyParam.Add("toiNgay1", DenNgay);
                // Both upper-bound names must receive the same value. If only one were null, the
                // IS NULL test and the TO_DATE comparison would disagree.
                dyParam.Add("toiNgay2", DenNgay);
                // Unlike the multi-facility method, a single decimal is compared with = rather
                // than expanded into an IN list.
                dyParam.Add("coso_id", CoSoID);
                // Page 1 with size 10 gives fromRow 0 and toRow 10, which selects ranks 1 to 10.
                dyParam.Add("fromRow", (pageNumber - 1) * pageSize);
                // For page 3 with size 10, fromRow is 20 and toRow is 30, so ranks 21 to 30 are
                // returned. A pageSize of 0 makes both bounds 0 and yields no rows.
                dyParam.Add("toRow", pageNumber * pageSize);
                // Dapper matches the SQL aliases to KeHoachTiemObject properties by name. The
                // extra rn column is ignored when no property carries that name.
                var dem = conn.Query<KeHoachTiemObject>(sql, dyParam);

                // The rows are buffered before this point, so closing the connection here does not
                // lose results.
                conn.Close();

                // Returns the page as a List, ordered by rank. The list is empty rather than null
                // when the page is past the last plan.
                return dem.ToList();
            }
        }

    }
}
