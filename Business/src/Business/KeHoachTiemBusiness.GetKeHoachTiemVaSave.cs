/*
 * Reads and saves KE_HOACH_TIEM records: single and batch lookups by id limited to
 * IS_ACTIVE.ACTIVE rows, a lookup of a record that is either DONE.HOAN_THANH or
 * IS_ACTIVE.INACTIVE, and the ids of plans at one CO_SO_ID whose KE_HOACH_TIEM_CHI_TIET rows fall
 * on a given day. It also runs a paged Oracle query that summarizes each plan with counts and a
 * list of ten_vacxin values. The LINQ methods use the context, All and repository of the generic
 * base. The paged listing opens its own connection through GetDbConnection and maps rows with
 * Dapper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using Model;
using System.Transactions;
using Model.TCMR;
using System.Data.Entity.SqlServer;
using Dapper;
using Varchar2 = System.String;
using Int16 = System.Int16;
using Int32 = System.Int32;
using Decimal = System.Decimal;
using System.Linq.Expressions;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Lay ke hoach tiem theo id
        /// </summary>
        /// <param name="KeHoachTiemId"></param>
        /// <returns></returns>
        public KE_HOACH_TIEM GetKeHoachTiemByID(Decimal KeHoachTiemId)
        {
            // Returns null when no row has this id or when the only match is not IS_ACTIVE.ACTIVE,
            // so callers cannot tell a missing plan from an inactive one.
            return context.KE_HOACH_TIEM.Where(tht => tht.KE_HOACH_TIEM_ID == KeHoachTiemId
                                                   && tht.IS_ACTIVE == IS_ACTIVE.ACTIVE).FirstOrDefault();
        }

        public List<KE_HOACH_TIEM> GetKeHoachTiemByIDNew(List<Decimal> ListKhtID)
        {
            // Contains over the id list becomes an IN filter. An empty list gives an empty result,
            // repeated ids still yield each row once, inactive ids are silently dropped, and
            // result order need not follow the input list.
            return All.Where(tht => ListKhtID.Contains(tht.KE_HOACH_TIEM_ID) && tht.IS_ACTIVE == IS_ACTIVE.ACTIVE).ToList();
        }

        /// <summary>
        /// Them moi hoac cap nhat thong tin Ke hoac tiem
        /// </summary>
        /// <param name="KeHoachTiem"></param>
        /// <returns></returns>
        public Decimal Save(KE_HOACH_TIEM KeHoachTiem)
        {
            try
            {
                // A zero KE_HOACH_TIEM_ID marks a new record, so any nonzero id is treated as an
                // existing row to update.
                if (KeHoachTiem.KE_HOACH_TIEM_ID == 0)
                {
                    repository.Insert(KeHoachTiem);
                }
                else
                {
                    repository.Update(KeHoachTiem);
                }
                // Save is called once after either branch, so insert and update share one commit
                // point.
                repository.Save();
                // The id is read only after repository.Save, so for an insert, any key the save
                // writes back onto the entity is what gets returned.
                return KeHoachTiem.KE_HOACH_TIEM_ID;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the original message. The
                // original exception is not attached as the inner exception.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Lấy ra kế hoạch tiêm hoàn thành hoặc hủy
        /// </summary>
        /// <param name="KeHoachTiemId"></param>
        /// <returns></returns>
        public KE_HOACH_TIEM GetKeHoachTiemHoanThanhHoacXoa(decimal KeHoachTiemId)
        {
            // Matches a plan that is complete or inactive; a plan that is still active and not
            // complete gives null. IS_ACTIVE.INACTIVE is cast to decimal to compare with the
            // column.
            return All.Where(kht => kht.KE_HOACH_TIEM_ID == KeHoachTiemId && (kht.DONE == DONE.HOAN_THANH
                                || kht.IS_ACTIVE == (decimal)IS_ACTIVE.INACTIVE)).FirstOrDefault();
        }

        /// <summary>
        /// Lay danh sach ke hoach tiem trong ngay
        /// </summary>
        /// <param name="ngaytiem"></param>
        /// <returns></returns>
        public List<Decimal> GetListKeHoachTiemNgayTiemAndCoSo(DateTime ngaytiem, int csId)
        {
            // The window is half-open, [ngaytiem, ngaytiem + 1 day). With a midnight ngaytiem it
            // covers exactly that calendar day; if ngaytiem carries a time of day, the window runs
            // 24 hours from that time instead.
            DateTime nextDate = ngaytiem.AddDays(1);
            // The join yields one id per matching detail row, so a plan with two active detail
            // rows on the day appears twice in the list. The query runs only when ToList is
            // called.
            IQueryable<Decimal> kehoachTiemByngay = context.KE_HOACH_TIEM.Join(context.KE_HOACH_TIEM_CHI_TIET,
                                                                     kht => kht.KE_HOACH_TIEM_ID,
                                                                     khtct => khtct.KE_HOACH_TIEM_ID,
                                                                     (kht, khtct) => new { kht, khtct })
                                                                     .Where(tu => tu.kht.IS_ACTIVE == IS_ACTIVE.ACTIVE
                                                                       && tu.khtct.IS_ACTIVE == IS_ACTIVE.ACTIVE
                                                                       && tu.khtct.NGAY_DU_DINH_TIEM >= ngaytiem
                                                                       && tu.khtct.NGAY_DU_DINH_TIEM < nextDate
                                                                       && tu.kht.CO_SO_ID == csId)
                                                                       .Select(etc => etc.kht.KE_HOACH_TIEM_ID);

            if (kehoachTiemByngay != null)
            {
                return kehoachTiemByngay.ToList();
            }
            return null;
        }

        /// <summary>
        /// Lay danh sach ke hoach tiem thao tu ngay->den ngay
        /// </summary>
        /// <param name="TuNgay"></param>
        /// <param name="DenNgay"></param>
        /// <returns></returns>
        public List<KeHoachTiemObject> GetListKeHoachTiemByCoSo(string TuNgay, string DenNgay, decimal CoSoID, int pageNumber, int pageSize)
        {
            // The using block disposes the connection even if the query throws.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The inner k1 groups rows per plan. TONG_DOI_TUONG counts listed DOI_TUONG_ID
                // rows, TONG_DA_TIEM counts those with so_mui_da_tiem > 0, and DA_MOI_TIEM counts
                // DA_MOI_TIEM = 1. A NULL date parameter disables that bound. ShowInHenTiem is 1
                // while today precedes NGAY_TIEM + SO_NGAY_TIEM: a plan starting today with
                // SO_NGAY_TIEM 2 gives -2, so 1; two days later it gives 0. LISTAGG joins
                // ten_vacxin names alphabetically. Rows with LOAI_KE_HOACH 3 are kept only when
                // TONG_DOI_TUONG > 0. rn numbers the grouped rows by NGAY_TIEM descending.
                string sql_1 = @"SELECT k1.ke_hoach_tiem_id AS KeHoachTiemId,
                                     k1.TRANG_THAI AS TrangThai,
                                     TO_CHAR (k1.NGAY_TIEM, 'dd/mm/yyyy') AS ThoiGian,
                                     k1.SO_NGAY_TIEM AS SoNgayTiem,
                                     k1.LOAI_KE_HOACH AS LoaiKeHoach,
                                     k1.TONG_DOI_TUONG AS TongSoTre,
                                     k1.TONG_DA_TIEM AS SoTreDaTiem,
                                     k1.DA_MOI_TIEM DaMoiTiem,
                                     k1.HINH_THUC_TIEM_CHUNG as HinhThucTiemChung, 
                                     (CASE
                                         WHEN TRUNC (SYSDATE) - TRUNC (k1.NGAY_TIEM + k1.SO_NGAY_TIEM) >= 0
                                         THEN
                                            0
                                         ELSE
                                            1
                                      END)
                                        AS ShowInHenTiem,
                                     k1.DIA_DIEM_TIEM as DiaDiemTiem,
                                     LISTAGG (TO_CHAR (vx.ten_vacxin), ', ')
                                        WITHIN GROUP (ORDER BY vx.ten_vacxin)
                                        AS ListVacxinStr,
                                     ROW_NUMBER() OVER (order by k1.NGAY_TIEM DESC) as rn
                                FROM (  SELECT /*+ INDEX(k KHT_CO_SO_ID) INDEX(kct KE_HOACH_TIEM_FK) INDEX(tht THT_DOI_TUONG_ID_IDX, THT_KE_HOACH_TIEM_IDX)  */ k.KE_HOACH_TIEM_ID,
                                               k.DONE AS TRANG_THAI,
                                               k.LOAI_KE_HOACH AS LOAI_KE_HOACH,
                                               TRUNC (k.NGAY_BAT_DAU) AS NGAY_TIEM,
                                               k.SO_NGAY_TIEM AS SO_NGAY_TIEM,
                                               k.DIA_DIEM_TIEM,
                                               k.HINH_THUC_TIEM_CHUNG,
                                               SUM (CASE WHEN dstt.DA_MOI_TIEM = 1 THEN 1 ELSE 0 END) DA_MOI_TIEM,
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
                                                  join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dstt2.DOI_TUONG_ID and dt.is_active = 0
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
                                                    OR trunc(k.ngay_bat_dau) >=
                                                          TRUNC (TO_DATE ( :tuNgay2, 'dd/mm/yyyy')))
                                               AND (   :toiNgay1 IS NULL
                                                    OR trunc(k.ngay_bat_dau) <=
                                                          TRUNC (TO_DATE ( :toiNgay2, 'dd/mm/yyyy')))
                                               AND k.co_so_id = :coso_id
                                      GROUP BY k.KE_HOACH_TIEM_ID,
                                               k.DONE,
                                               k.LOAI_KE_HOACH,
                                               TRUNC (k.NGAY_BAT_DAU),
                                               k.SO_NGAY_TIEM, k.DIA_DIEM_TIEM, k.HINH_THUC_TIEM_CHUNG ) k1
                                     LEFT JOIN
                                     (SELECT DISTINCT v.ten_vacxin, kct1.ke_hoach_tiem_id
                                        FROM danh_sach_vacxin_tiem d1
                                             JOIN ke_hoach_tiem_chi_tiet kct1
                                                ON d1.ke_hoach_tiem_chi_tiet_id = kct1.ke_hoach_tiem_chi_tiet_id
                                                JOIN DANH_SACH_TRE_TIEM dstt ON dstt.IS_ACTIVE = 0 and dstt.KE_HOACH_TIEM_CHI_TIET_ID = kct1.KE_HOACH_TIEM_CHI_TIET_ID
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
                                     k1.DIA_DIEM_TIEM,
                                     k1.LOAI_KE_HOACH,
                                     k1.TONG_DOI_TUONG,
                                     k1.TONG_DA_TIEM, k1.DA_MOI_TIEM, k1.HINH_THUC_TIEM_CHUNG ";

                // The wrapper keeps only rows whose rn falls within the requested page and returns
                // them in rn order, newest start date first.
                string sql_paging = "select p.* from (" + sql_1 + ") p where p.rn > :fromRow and p.rn <= :toRow order by p.rn ";

                DynamicParameters param = new DynamicParameters();

                // Each date is bound twice because the SQL uses one placeholder for the IS NULL
                // test and another for TO_DATE. A null TuNgay removes the lower bound; otherwise
                // the text must match dd/mm/yyyy.
                param.Add("tuNgay1", TuNgay);
                param.Add("tuNgay2", TuNgay);

                // DenNgay follows the same rule as TuNgay, for the upper bound on the truncated
                // start date.
                param.Add("toiNgay1", DenNgay);
                param.Add("toiNgay2", DenNgay);

                // The CO_SO_ID filter is applied inside k1, before grouping, so counts never mix
                // plans from other sites.
                param.Add("coso_id", CoSoID);

                // fromRow is exclusive and toRow inclusive. For example, pageNumber 2 with
                // pageSize 20 gives fromRow 20 and toRow 40, so rows 21 to 40. A pageNumber of 1
                // starts at row 1, and a pageNumber of 0 or less yields nothing.
                param.Add("fromRow", (pageNumber - 1) * pageSize);
                param.Add("toRow", pageNumber * pageSize);

                // Dapper matches result columns to KeHoachTiemObject properties by their aliases,
                // such as KeHoachTiemId, ThoiGian and ListVacxinStr. ThoiGian arrives as
                // dd/mm/yyyy text, not as a date.
                var lst = connection.Query<KeHoachTiemObject>(sql_paging, param);
                // The connection is closed explicitly before the list is built. This is fine
                // because Dapper's Query buffers all rows by default.
                connection.Close();
                // An empty page gives an empty list, never null.
                return lst.ToList();
            }
        }
    }
}
