/*
 * Stores, looks up and soft-deletes post-vaccination follow-up records (THEO_DOI_SAU_TIEM) and the
 * reaction history rows tied to them, all in Oracle. Saves and simple filters go through the
 * repository and the inherited All set. Lookups by time, joins and the plain child-row deletion
 * use Dapper Query/Execute with raw SQL, and the async delete runs SQL through the context's
 * Database. Every read keeps only rows with IS_ACTIVE = 0, and deleting sets IS_ACTIVE = 1 on the
 * follow-up and on the LICH_SU_PHAN_UNG_SAU_TIEM and XU_TRI_SAU_TIEM rows that share its
 * THEO_DOI_SAU_TIEM_ID.
 */
using Business.CommonBusiness;
using DAL.Repository;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    /// <summary>
    /// Business layer for post-vaccination follow-up records, built on the generic base for
    /// THEO_DOI_SAU_TIEM; in every query here IS_ACTIVE 0 means a live row and 1 means
    /// soft-deleted.
    /// </summary>
    public class TheoDoiSauTiemBusiness : GenericBussiness<THEO_DOI_SAU_TIEM>
    {
        /// <summary>
        /// Hàm khởi tạo
        /// </summary>
        /// <param name="context"></param>
        public TheoDoiSauTiemBusiness(Model.TCMR.Entities context = null) : base(context)
        {
            // The inherited repository is replaced with the specific one, built on the same
            // context passed to the base, so Insert/Update/Save and All work on one context.
            repository = new TheoDoiSauTiemRepository(context);
        }

        /// <summary>
        /// Inserts or updates one follow-up record and returns its key.
        /// </summary>
        public decimal Save(THEO_DOI_SAU_TIEM theoDoiSauTiem)
        {
            try
            {
                // A key of 0 marks a new record; any other value is treated as an existing row and
                // updated.
                if (theoDoiSauTiem.THEO_DOI_SAU_TIEM_ID == 0)
                    repository.Insert(theoDoiSauTiem);
                else
                    repository.Update(theoDoiSauTiem);
                // The key is read only after Save, so a key that the save fills in on insert is
                // the one returned.
                repository.Save();
                return theoDoiSauTiem.THEO_DOI_SAU_TIEM_ID;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message, not
                // its type or inner exception.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Hàm lấy theo dõi sau tiêm theo ke hoạch tiêm, đối tượng tiêm
        /// </summary>
        /// <returns></returns>
        public THEO_DOI_SAU_TIEM GetByKeHoachAndDoiTuong(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            // Returns null when nothing matches; with several active matches the query has no
            // ordering, so which one comes back is not fixed.
            return All.Where(o => o.IS_ACTIVE == (short)0 && o.KE_HOACH_TIEM_ID == KeHoachTiemID && o.DOI_TUONG_ID == DoiTuongID).FirstOrDefault();
        }

        /// <summary>
        /// Hàm lấy danh sách theo dõi sau tiêm theo ke hoạch tiêm, đối tượng tiêm
        /// </summary>
        /// <returns></returns>
        public List<THEO_DOI_SAU_TIEM> GetDsTheoDoiSauTiemByKeHoachAndDoiTuong(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            // Same filter as GetByKeHoachAndDoiTuong but returns every active match; the list is
            // empty when there are none.
            return All.Where(o => o.IS_ACTIVE == (short)0 && o.KE_HOACH_TIEM_ID == KeHoachTiemID && o.DOI_TUONG_ID == DoiTuongID).ToList();
        }

        /// <summary>
        /// Hàm lấy theo dõi sau tiêm theo ke hoạch tiêm, đối tượng tiêm
        /// </summary>
        /// <returns></returns>
        public THEO_DOI_SAU_TIEM GetByKeHoachAndDoiTuongAndNgayTao(decimal KeHoachTiemID, decimal DoiTuongID, string NgayTao)
        {
            // Finds the follow-up created at an exact second: NgayTao must be text in the
            // dd/MM/yyyy HH24:MI:SS layout, e.g. "05/03/2021 14:07:09", because the SQL compares
            // it with to_char of NGAY_TAO rather than comparing dates.
            var parameter = new DynamicParameters();
            parameter.Add(name: "keHoachTiemID", KeHoachTiemID);
            parameter.Add(name: "doiTuongID", DoiTuongID);
            parameter.Add(name: "ngayTao", NgayTao);
            string sqlCommand = @"select * from THEO_DOI_SAU_TIEM where IS_ACTIVE = 0 and KE_HOACH_TIEM_ID = :keHoachTiemID and DOI_TUONG_ID = :doiTuongID and to_char(ngay_tao, 'dd/MM/yyyy hh24:mi:ss') = :ngayTao";
            return Query<THEO_DOI_SAU_TIEM>(sqlCommand, parameter).FirstOrDefault();
        }

        /// <summary>
        /// Hàm lấy theo dõi sau tiêm theo ke hoạch tiêm, đối tượng tiêm
        /// </summary>
        /// <returns></returns>
        public List<THEO_DOI_SAU_TIEM> GetByKeHoachAndDoiTuongNew(List<decimal> ListKeHoachTiemID, decimal DoiTuongID)
        {
            // Matches any plan ID in the list; an empty list gives an empty result.
            return All.Where(o => o.IS_ACTIVE == (short)0 && ListKeHoachTiemID.Contains(o.KE_HOACH_TIEM_ID) && o.DOI_TUONG_ID == DoiTuongID).ToList();
        }

        public THEO_DOI_SAU_TIEM GetTheoDoiSauTiemById(decimal theoDoiSauTiemId)
        {
            var parameter = new DynamicParameters();
            parameter.Add(name: "theoDoiSauTiemId", theoDoiSauTiemId);

            // Soft-deleted rows are excluded, so this returns null for a deleted or unknown ID.
            string sqlCommand = "select * from THEO_DOI_SAU_TIEM where THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId and IS_ACTIVE = 0";
            return Query<THEO_DOI_SAU_TIEM>(sqlCommand, parameter).FirstOrDefault();
        }

        public THEO_DOI_SAU_TIEM GetByLichSuTiemAndNgayTao(decimal LichSuTiemId, string NgayTao)
        {
            var parameter = new DynamicParameters();
            parameter.Add(name: "LichSuTiemId", LichSuTiemId);
            parameter.Add(name: "ngayTao", NgayTao);
            // Same exact-second text match on NGAY_TAO as GetByKeHoachAndDoiTuongAndNgayTao, but
            // keyed on LICH_SU_TIEM_ID only, with no subject filter.
            string sqlCommand = @"select * from THEO_DOI_SAU_TIEM where IS_ACTIVE = 0 and lich_su_tiem_id = :LichSuTiemId and to_char(ngay_tao, 'dd/MM/yyyy hh24:mi:ss') = :ngayTao";
            return Query<THEO_DOI_SAU_TIEM>(sqlCommand, parameter).FirstOrDefault();
        }

        /// <summary>
        /// Soft-deletes a follow-up and then its reaction history and treatment rows, recording who
        /// made the change and when.
        /// </summary>
        public async Task XoaThongTinTheoDoiSauTiem(decimal theoDoiSauTiemId, decimal userId)
        {
            // IS_ACTIVE = 1 is written into the SQL text and the user and ID are bound; the
            // parameters are added in the same order their placeholders appear, which matters when
            // binding is by position.
            string sql = @"UPDATE THEO_DOI_SAU_TIEM SET IS_ACTIVE =  " + ((short)1) + ", NGAY_SUA = sysdate, NGUOI_SUA = :nguoiSua WHERE THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId ";
            List<OracleParameter> lstParams = new List<OracleParameter>();
            lstParams.Add(new OracleParameter("nguoiSua", userId));
            lstParams.Add(new OracleParameter("theoDoiSauTiemId", theoDoiSauTiemId));

            var rowAffected = await context.Database.ExecuteSqlCommandAsync(sql, lstParams.ToArray());
            // The WHERE clause has no IS_ACTIVE condition, so an already deleted row still counts
            // as updated; the exception is raised only when the ID does not exist at all.
            if (rowAffected < 1)
            {
                throw new Exception("Thông tin theo dõi sau tiêm không tồn tại");
            }

            // The child updates use only the ID placeholder, so the list is rebuilt with that
            // single parameter before they run.
            lstParams.Clear();
            lstParams.Add(new OracleParameter("theoDoiSauTiemId", theoDoiSauTiemId));
            // Child rows are marked inactive without a check on the affected count, so a follow-up
            // with no reactions or treatments finishes without error.
            string updatePUST = string.Format(@"UPDATE LICH_SU_PHAN_UNG_SAU_TIEM SET IS_ACTIVE = {0} WHERE THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId", ((short)1));
            await context.Database.ExecuteSqlCommandAsync(updatePUST, lstParams.ToArray());
            string updatexutrisautiem = string.Format(@"UPDATE XU_TRI_SAU_TIEM SET IS_ACTIVE = {0} WHERE THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId", ((short)1));
            await context.Database.ExecuteSqlCommandAsync(updatexutrisautiem, lstParams.ToArray());
        }

        /// <summary>
        /// Marks the reaction history and treatment rows of a follow-up as inactive but leaves the
        /// follow-up itself and its modifier fields untouched, for example before those children
        /// are saved again.
        /// </summary>
        public void XoaThongTinPhanUngSauTiemVaXuTri(decimal theoDoiSauTiemId)
        {
            var parameter = new DynamicParameters();
            parameter.Add(name: "theoDoiSauTiemId", theoDoiSauTiemId);

            string updatePustSql = string.Format(@"UPDATE LICH_SU_PHAN_UNG_SAU_TIEM SET IS_ACTIVE = {0} WHERE THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId", ((short)1));
            Execute(sql: updatePustSql, param: parameter);

            string updatexutrisautiem = string.Format(@"UPDATE XU_TRI_SAU_TIEM SET IS_ACTIVE = {0} WHERE THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId", ((short)1));
            Execute(sql: updatexutrisautiem, param: parameter);
        }

        /// <summary>
        /// Hàm lấy lịch sử phản ứng sau tiêm của đối tượng
        /// </summary>
        /// <param name="theoDoiSauTiemId"></param>
        /// <returns></returns>
        public List<DoiTuongPhanUngSauTiemBO> GetDsLichSuPhanUngSauTiem(decimal theoDoiSauTiemId)
        {
            // The LEFT JOIN keeps reaction rows whose catalogue entry is missing or inactive;
            // those come back with PHAN_UNG_CHA_ID and MO_TA null, while PHAN_UNG_KHAC and GHI_CHU
            // still hold what was recorded.
            string sql = @"SELECT lspust.LICH_SU_PHAN_UNG_SAU_TIEM_ID,
                                                   lspust.PHAN_UNG_ID,
                                                   lspust.GHI_CHU,
                                                   lspust.NGAY_PHAN_UNG,
                                                   lspust.NGAY_KET_THUC,
                                                   lspust.PHAN_UNG_KHAC,
                                                   pust.PHAN_UNG_CHA_ID,
                                                   pust.MO_TA
                                              FROM LICH_SU_PHAN_UNG_SAU_TIEM lspust
                                                   LEFT JOIN (SELECT * FROM PHAN_UNG_SAU_TIEM WHERE IS_ACTIVE = 0) pust
                                                      ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                             WHERE     lspust.THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId
                                                   AND lspust.IS_ACTIVE = 0";
            var parameter = new DynamicParameters();
            parameter.Add(name: "theoDoiSauTiemId", theoDoiSauTiemId);
            return Query<DoiTuongPhanUngSauTiemBO>(sql, parameter).ToList();
        }

        /// <summary>
        /// Runs the same query and binding as GetDsLichSuPhanUngSauTiem(decimal) and returns the
        /// same rows.
        /// </summary>
        public List<DoiTuongPhanUngSauTiemBO> CovidGetDsLichSuPhanUngSauTiem(decimal theoDoiSauTiemId)
        {
            string sql = @"SELECT lspust.LICH_SU_PHAN_UNG_SAU_TIEM_ID,
                                                   lspust.PHAN_UNG_ID,
                                                   lspust.GHI_CHU,
                                                   lspust.NGAY_PHAN_UNG,
                                                    lspust.NGAY_KET_THUC,
                                                   lspust.PHAN_UNG_KHAC,
                                                   pust.PHAN_UNG_CHA_ID,
                                                   pust.MO_TA
                                              FROM LICH_SU_PHAN_UNG_SAU_TIEM lspust
                                                   LEFT JOIN (SELECT * FROM PHAN_UNG_SAU_TIEM WHERE IS_ACTIVE = 0) pust
                                                      ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                             WHERE     lspust.THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId
                                                   AND lspust.IS_ACTIVE = 0";
            var parameter = new DynamicParameters();
            parameter.Add(name: "theoDoiSauTiemId", theoDoiSauTiemId);
            return Query<DoiTuongPhanUngSauTiemBO>(sql, parameter).ToList();
        }

        /// <summary>
        /// Hàm lấy lịch sử phản ứng sau tiêm của đối tượng
        /// </summary>
        /// <param name="thoiGianGhiNhan"></param>
        /// <param name="theoDoiSauTiemId"></param>
        /// <returns></returns>
        public List<DoiTuongPhanUngSauTiemBO> GetDsLichSuPhanUngSauTiem(string thoiGianGhiNhan, decimal theoDoiSauTiemId)
        {
            // Narrows the reaction list to those recorded at one exact second: thoiGianGhiNhan
            // must be DD/MM/YYYY HH24:MI:SS text matching NGAY_PHAN_UNG, so fractional seconds in
            // the stored value are not part of the match.
            string sql = @"SELECT lspust.LICH_SU_PHAN_UNG_SAU_TIEM_ID,
                                                   lspust.PHAN_UNG_ID,
                                                   lspust.GHI_CHU,
                                                   lspust.NGAY_PHAN_UNG,
                                                   lspust.NGAY_KET_THUC,
                                                   lspust.PHAN_UNG_KHAC,
                                                   pust.PHAN_UNG_CHA_ID,
                                                   pust.MO_TA
                                              FROM LICH_SU_PHAN_UNG_SAU_TIEM lspust
                                                   LEFT JOIN (SELECT * FROM PHAN_UNG_SAU_TIEM WHERE IS_ACTIVE = 0) pust
                                                      ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                             WHERE     lspust.THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId
                                                    and lspust.IS_ACTIVE = 0
                                                   AND TO_CHAR(lspust.ngay_phan_ung, 'DD/MM/YYYY HH24:MI:SS') = :thoiGianGhiNhan
";
            var parameter = new DynamicParameters();
            parameter.Add(name: "theoDoiSauTiemId", theoDoiSauTiemId);
            parameter.Add(name: "thoiGianGhiNhan", thoiGianGhiNhan);
            return Query<DoiTuongPhanUngSauTiemBO>(sql, parameter).ToList();
        }

        /// <summary>
        /// Gives one entry per distinct reaction time of the follow-up, oldest first, for example
        /// to list recording times before loading each group with the string overload.
        /// </summary>
        public List<DoiTuongPhanUngSauTiemBO> GetDsLichSuPhanUngSauTiem_GroupByTime(decimal theoDoiSauTiemId)
        {
            // Only NGAY_PHAN_UNG is selected, so the other properties of each returned object keep
            // their default values; the join adds no filter and the GROUP BY collapses any
            // repeated times into one row.
            string sql = @"SELECT     lspust.ngay_phan_ung
                                              FROM LICH_SU_PHAN_UNG_SAU_TIEM lspust
                                                   LEFT JOIN (SELECT * FROM PHAN_UNG_SAU_TIEM WHERE IS_ACTIVE = 0) pust
                                                      ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                             WHERE     lspust.THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId
                                                        and lspust.is_active = 0
                                             GROUP BY lspust.NGAY_PHAN_UNG, lspust.is_active
                                            ORDER BY
                                                lspust.ngay_phan_ung asc
                                            ";
            var parameter = new DynamicParameters();
            parameter.Add(name: "theoDoiSauTiemId", theoDoiSauTiemId);
            return Query<DoiTuongPhanUngSauTiemBO>(sql, parameter).ToList();
        }

        /// <summary>
        /// Returns the IDs of active follow-ups for the plan and subject that have at least one
        /// active reaction row, one entry per ID in ascending order.
        /// </summary>
        public List<DoiTuongPhanUngSauTiemBO> GetDsLichSuPhanUngSauTiemByDTandKHT(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            // The IN subquery selects follow-ups by plan and subject and the outer query drops
            // those without an active reaction; only THEO_DOI_SAU_TIEM_ID is filled on each
            // result.
            string sql = @"SELECT     lspust.THEO_DOI_SAU_TIEM_ID
                                              FROM LICH_SU_PHAN_UNG_SAU_TIEM lspust
                                                   LEFT JOIN (SELECT * FROM PHAN_UNG_SAU_TIEM WHERE IS_ACTIVE = 0 ) pust
                                                      ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                              WHERE lspust.is_active = 0 and lspust.THEO_DOI_SAU_TIEM_ID in 
(SELECT THEO_DOI_SAU_TIEM_ID FROM THEO_DOI_SAU_TIEM WHERE IS_ACTIVE = 0 and KE_HOACH_TIEM_ID =:KeHoachTiemID and DOI_TUONG_ID =:DoiTuongID)
                                             GROUP BY lspust.THEO_DOI_SAU_TIEM_ID, lspust.is_active
                                            ORDER BY
                                                lspust.THEO_DOI_SAU_TIEM_ID asc
                                            ";
            var parameter = new DynamicParameters();
            parameter.Add(name: "KeHoachTiemID", KeHoachTiemID);
            parameter.Add(name: "DoiTuongID", DoiTuongID);
            return Query<DoiTuongPhanUngSauTiemBO>(sql, parameter).ToList();
        }

        /// <summary>
        /// Same as GetDsLichSuPhanUngSauTiemByDTandKHT, but the follow-ups are chosen by
        /// LICH_SU_TIEM_ID instead of the plan.
        /// </summary>
        public List<DoiTuongPhanUngSauTiemBO> GetDsLichSuPhanUngSauTiemByDTandLST(decimal LichSuTiemID, decimal DoiTuongID)
        {
            string sql = @"SELECT     lspust.THEO_DOI_SAU_TIEM_ID
                                              FROM LICH_SU_PHAN_UNG_SAU_TIEM lspust
                                                   LEFT JOIN (SELECT * FROM PHAN_UNG_SAU_TIEM WHERE IS_ACTIVE = 0 ) pust
                                                      ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                              WHERE lspust.is_active = 0 and lspust.THEO_DOI_SAU_TIEM_ID in 
(SELECT THEO_DOI_SAU_TIEM_ID FROM THEO_DOI_SAU_TIEM WHERE IS_ACTIVE = 0 and LICH_SU_TIEM_ID =:KeHoachTiemID and DOI_TUONG_ID =:DoiTuongID)
                                             GROUP BY lspust.THEO_DOI_SAU_TIEM_ID, lspust.is_active
                                            ORDER BY
                                                lspust.THEO_DOI_SAU_TIEM_ID asc
                                            ";
            var parameter = new DynamicParameters();
            // The bind name KeHoachTiemID carries LichSuTiemID here, matching the :KeHoachTiemID
            // placeholder compared with LICH_SU_TIEM_ID, so the name and the SQL must change
            // together.
            parameter.Add(name: "KeHoachTiemID", LichSuTiemID);
            parameter.Add(name: "DoiTuongID", DoiTuongID);
            return Query<DoiTuongPhanUngSauTiemBO>(sql, parameter).ToList();
        }
    }
}
