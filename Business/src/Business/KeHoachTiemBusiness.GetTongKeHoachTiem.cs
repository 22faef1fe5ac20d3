/*
 * Reads and soft-deletes KE_HOACH_TIEM plans and their joined detail, child-list, injection and
 * vaccine rows through three data paths: raw Oracle SQL via Dapper on a connection from
 * GetDbConnection, raw SQL via the Entity Framework context's Database.SqlQuery, and LINQ over the
 * context sets. A row counts as live only when its IS_ACTIVE column is 0, and every query filters
 * each joined table on that. The count method returns how many plans have an active detail row
 * inside an optional date window. The two lookups return one plan or null, and the delete method
 * marks a plan inactive and reports the outcome as a message string.
 */
using Business.CommonBusiness;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.Web.UI;
using Dapper;
using Model.TCMR;
using System.Data;
using System.Data.Entity;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns the number of distinct plans that match the filters. TuNgay and DenNgay are
        /// day/month/year strings or null, and a null bound is not applied. A loaiCoSo of -1 means
        /// no filter; any other value keeps only plans whose cosotiemchung row has that PHANLOAI.
        /// </summary>
        public Int32 GetTongKeHoachTiem(string TuNgay, string DenNgay, int loaiCoSo)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // When a value is given, this inner join is spliced in at the {0} placeholder
                // before the WHERE, so plans without a matching cosotiemchung row drop out. For -1
                // the string is empty and the SQL contains no :loaiCoSo placeholder.
                var conditionCSTC = loaiCoSo == -1 ? "" : " join cosotiemchung cs on k.co_so_id = cs.coso_id and cs.phanloai = :loaiCoSo ";
                // The inner query groups per plan, counting linked children (TONG_DOI_TUONG) and
                // those with at least one recorded dose (TONG_DA_TIEM). A plan needs at least one
                // active detail row in the date window, because that join is inner. Plans with
                // LOAI_KE_HOACH 3 are kept only when TONG_DOI_TUONG is above 0, so a type 3 plan
                // with no active children is not counted, while a type 1 plan with none is. The
                // outer grouping yields one row per plan, so the vaccine list and the other
                // columns do not change the count.
                StringBuilder strBuilder = new StringBuilder(string.Format(@"SELECT COUNT(*) FROM (SELECT k1.ke_hoach_tiem_id AS KeHoachTiemId,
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
                                               (SELECT dstt1.DOI_TUONG_ID, dstt1.ke_hoach_tiem_chi_tiet_id
                                                  FROM danh_sach_tre_tiem dstt1
                                                 WHERE dstt1.is_active = 0) dstt
                                                  ON kct.ke_hoach_tiem_chi_tiet_id =
                                                        dstt.ke_hoach_tiem_chi_tiet_id
                                               LEFT JOIN (SELECT *
                                                            FROM thuc_hien_tiem
                                                           WHERE is_active = 0) tht
                                                  ON (    dstt.doi_tuong_id = tht.doi_tuong_id
                                                      AND tht.ke_hoach_tiem_id = k.ke_hoach_tiem_id){0} WHERE     k.is_active = 0
                                               AND kct.is_active = 0
                                               AND (   :tuNgay1 IS NULL
                                                    OR kct.ngay_du_dinh_tiem >=
                                                          TRUNC (TO_DATE ( :tuNgay2, 'dd/mm/yyyy')))
                                               AND (   :toiNgay1 IS NULL
                                                    OR kct.ngay_du_dinh_tiem <=
                                                          TRUNC (TO_DATE ( :toiNgay2, 'dd/mm/yyyy')))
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
                )", conditionCSTC));

                Dapper.DynamicParameters odyn = new DynamicParameters();

                // Each date is bound twice because the SQL uses one placeholder for the null test
                // and another for the comparison.
                odyn.Add("tuNgay1", TuNgay);
                odyn.Add("tuNgay2", TuNgay);
                odyn.Add("toiNgay1", DenNgay);
                odyn.Add("toiNgay2", DenNgay);
                odyn.Add("loaiCoSo", loaiCoSo);
                // An aggregate with no GROUP BY returns exactly one row, so QueryFirst always has
                // a row to read and the result is 0 when nothing matches.
                int rs = Dapper.SqlMapper.QueryFirst<int>(conn, /*language=sql*/ strBuilder.ToString(), odyn);
                conn.Close();
                return rs;
            }
        }

        /// <summary>
        /// Loads one plan by ID, but only if it is active and its co_so_id equals CoSoID; otherwise
        /// FirstOrDefault returns null. TrangThaiTiepDon holds the number of active injection
        /// records with at least one dose for the plan. Both DONE and TrangThai come from the same
        /// DONE column.
        /// </summary>
        public CommonBusiness.KeHoachTiemObject GetKeHoachTiemByCoSo(decimal CoSoID, decimal KeHoachTiemID)
        {
            List<Oracle.ManagedDataAccess.Client.OracleParameter> parameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            System.Text.StringBuilder sqlCount = new System.Text.StringBuilder();
            sqlCount.Append("SELECT kht.KE_HOACH_TIEM_ID AS KeHoachTiemId, ");
            sqlCount.Append("  TO_CHAR(kht.NGAY_BAT_DAU, 'dd/mm/yyyy')          AS ThoiGian, ");
            sqlCount.Append("  kht.DONE         AS DONE, ");
            sqlCount.Append("  kht.LOAI_KE_HOACH         AS LoaiKeHoach, ");
            sqlCount.Append("  kht.DONE TrangThai, ");
            sqlCount.Append("  (SELECT COUNT(*) ");
            sqlCount.Append("  FROM THUC_HIEN_TIEM tht ");
            sqlCount.Append("  WHERE tht.IS_ACTIVE      = 0 AND tht.SO_MUI_DA_TIEM > 0 ");
            sqlCount.Append("  AND tht.KE_HOACH_TIEM_ID = kht.KE_HOACH_TIEM_ID ");
            sqlCount.Append("  AND kht.is_active       = 0 ");
            sqlCount.Append("  ) AS TrangThaiTiepDon ");
            sqlCount.Append("FROM ke_hoach_tiem kht ");
            sqlCount.Append("LEFT JOIN ");
            sqlCount.Append("  (SELECT tht.ke_hoach_tiem_id, ");
            sqlCount.Append("    COUNT(tht.doi_tuong_id) AS So_tre_da_tiem ");
            sqlCount.Append("  FROM THUC_HIEN_TIEM tht ");
            sqlCount.Append("  WHERE tht.is_active = 0 AND tht.SO_MUI_DA_TIEM > 0 ");
            sqlCount.Append("  GROUP BY tht.ke_hoach_tiem_id ");
            sqlCount.Append("  ) tht ");
            sqlCount.Append("ON tht.KE_HOACH_TIEM_ID      = kht.KE_HOACH_TIEM_ID ");
            sqlCount.Append("WHERE kht.is_active          = 0 ");
            sqlCount.Append("AND kht.co_so_id             = :pCO_SO_ID ");
            sqlCount.Append("AND kht.KE_HOACH_TIEM_ID             = :pKE_HOACH_TIEM_ID ");

            // These names match the :pCO_SO_ID and :pKE_HOACH_TIEM_ID placeholders in the SQL.
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pCO_SO_ID", CoSoID));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pKE_HOACH_TIEM_ID", KeHoachTiemID));

            // SqlQuery fills KeHoachTiemObject by matching the column aliases to its property
            // names.
            return this.context.Database.SqlQuery<CommonBusiness.KeHoachTiemObject>(sqlCount.ToString(), parameters.ToArray()).FirstOrDefault();
        }
        /// <summary>
        /// Finds a plan with LOAI_KE_HOACH 1 at csId whose active detail row has a planned day
        /// between the first of the current month and yesterday. It picks the plan with the latest
        /// planned day and returns null when none exists.
        /// </summary>
        public KE_HOACH_TIEM GetKeHoachTiemGanNhatTrongThangHienTai(int csId)
        {
            DateTime dateToday = DateTime.Now;
            // This is the first of the month at midnight. dateToday keeps the current time, but
            // both sides are truncated to the day, so the upper bound excludes today. On the first
            // day of a month the window is empty and the result is null.
            DateTime dateBegin = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // Because this is a join, a plan with several detail rows in the window can appear
            // more than once. Ordering by day descending and taking the first gives the plan of
            // the latest such row, and ties on the same day have no further order.
            var listKeHoachTiem = (from kht in context.KE_HOACH_TIEM
                                   join khtct in context.KE_HOACH_TIEM_CHI_TIET on kht.KE_HOACH_TIEM_ID equals khtct.KE_HOACH_TIEM_ID 
                                   where kht.IS_ACTIVE == 0 && khtct.IS_ACTIVE == 0 
                                   && kht.LOAI_KE_HOACH == 1
                                   && DbFunctions.TruncateTime(khtct.NGAY_DU_DINH_TIEM) >= DbFunctions.TruncateTime(dateBegin) 
                                   && DbFunctions.TruncateTime(khtct.NGAY_DU_DINH_TIEM) < DbFunctions.TruncateTime(dateToday)
                                   && kht.CO_SO_ID == csId
                                   orderby DbFunctions.TruncateTime(khtct.NGAY_DU_DINH_TIEM) descending
                                   select kht).FirstOrDefault();
            return listKeHoachTiem;
        }

        /// <summary>
        /// Soft-deletes a plan. It returns an empty string on success, or a Vietnamese message when
        /// the plan is not found or saving throws.
        /// </summary>
        public string DeleteLichTiem(long objectId, CommonBusiness.UserInfoBO user = null)
        {
            var statusValue = 1;
            string Message = string.Empty;
            try
            {
                // Only live rows are looked up, so an ID that was already deleted is reported as
                // not existing.
                var lichtiem = All.Where(o => o.KE_HOACH_TIEM_ID == objectId && o.IS_ACTIVE == 0).FirstOrDefault();
                if (lichtiem == null)
                {
                    Message = "Kế hoạch tiêm không tồn tại trong hệ thống";
                    return Message;
                }
                // Setting IS_ACTIVE to 1 hides the plan from every query here, since they all
                // filter on 0.
                lichtiem.IS_ACTIVE = statusValue;
                // Without a user, NGUOI_SUA keeps its previous value, while NGAY_SUA is always
                // updated.
                if (user != null)
                    lichtiem.NGUOI_SUA = user.UserID;
                lichtiem.NGAY_SUA = DateTime.Now;
                Save(lichtiem);
                Message = string.Empty;
            }
            catch (Exception Ex)
            {
                // The exception is logged and not rethrown, so callers see only the generic
                // message.
                log.Error(Ex.Message + "\n" + Ex.StackTrace);
                Message = "Có lỗi khi xóa kế hoạch tiêm";
            }
            return Message;
        }
    }
}
