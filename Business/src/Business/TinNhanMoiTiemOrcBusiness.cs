/*
 * Reads, inserts, updates and soft-deletes rows in two Oracle tables, TIN_NHAN_MOI_TIEM and
 * TIN_NHAN_MOI_UONG_VTM_A, which share a column layout: text in NOI_DUNG and NOI_DUNG_EN, a phone
 * number, a TRANG_THAI status, an IS_ACTIVE flag and a planned date. Three data paths are used
 * side by side. Reads and the two full-row updates go through Dapper on a fresh connection from
 * GetDbConnection for each call. Single inserts and set-based updates go through the inherited
 * Entity Framework context. The two batch inserts use their own OracleHelper connection with
 * Oracle array binding. Reads only see IS_ACTIVE = 0 rows, and removal sets is_active = 1, so
 * removed rows stay in the table but drop out of every filtered query.
 */
using Dapper;
using DAL;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using SqlTool;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using BIZ = Business.CommonBusiness;

namespace Business.Business
{
    /// <summary>
    /// Holds no state of its own: GetDbConnection, context and log are not declared here and come
    /// from the GenericBussiness&lt;object&gt; base. Each method is therefore independent and can
    /// be called in any order, with no setup call needed first.
    /// </summary>
    public class TinNhanMoiTiemOrcBusiness : GenericBussiness<object>
    {
        #region CRUD

        /// <summary>
        /// Returns the active TIN_NHAN_MOI_TIEM row with the given primary key, or null when no row
        /// matches. A row that DeleteByDanhSachTreTiemId or XoaTinNhanChuaGui has set to is_active
        /// = 1 also returns null, even though it still exists.
        /// </summary>
        public async Task<BIZ.DichVuTinNhan.TinNhanMoiTiemBO> FindByID(decimal Id)
        {
            // The connection is created and disposed inside this call, so nothing carries over
            // between calls. Two reads made one after the other may see different data if another
            // writer commits in between.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // IS_ACTIVE = 0 is the "not removed" value throughout this class. Every removal
                // path writes 1, so dropping this filter would bring back soft-deleted rows.
                string query = "SElECT * FROM TIN_NHAN_MOI_TIEM WHERE IS_ACTIVE = 0 and TIN_NHAN_MOI_TIEM_ID = :id";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("id", Id);

                // QueryFirstOrDefaultAsync maps the first row by column name onto the business
                // object. It gives null rather than throwing when the id has no active row.
                var result = await connection.QueryFirstOrDefaultAsync<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>(query, dynamicParameters);
                connection.Close();
                return result;
            }
        }
        /// <summary>
        /// Finds one active message for a list row, restricted to TRANG_THAI 0 or 2, so rows with
        /// any other status are ignored. The query has no ORDER BY, so when several rows qualify,
        /// which one comes back is not defined. Returns null when none qualify.
        /// </summary>
        public async Task<BIZ.DichVuTinNhan.TinNhanMoiTiemBO> FindByDanhSachTreTiemID(decimal DanhSachTreTiemId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = @"SElECT * FROM TIN_NHAN_MOI_TIEM WHERE IS_ACTIVE = 0 and DANH_SACH_TRE_TIEM_ID = :dsttId 
                                and TRANG_THAI IN (0,2)";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("dsttId", DanhSachTreTiemId);

                var result = await connection.QueryFirstOrDefaultAsync<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>(query, dynamicParameters);
                connection.Close();
                return result;
            }
        }
        /// <summary>
        /// Unlike FindByDanhSachTreTiemID, this takes every active row for the list id whatever its
        /// status, including TRANG_THAI = 1. It returns an empty list, not null, when nothing
        /// matches.
        /// </summary>
        public async Task<List<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>> KiemTraBanGhiMoiTiem(decimal DanhSachTreTiemId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = "SElECT * FROM TIN_NHAN_MOI_TIEM WHERE IS_ACTIVE = 0 and DANH_SACH_TRE_TIEM_ID = :dsttId";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("dsttId", DanhSachTreTiemId);

                var result = (await connection.QueryAsync<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>(query, dynamicParameters)).ToList();
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Same lookup as KiemTraBanGhiMoiTiem, but on TIN_NHAN_MOI_UONG_VTM_A, keyed by
        /// DANH_SACH_DINH_DUONG_ID. It returns all active rows of any status, or an empty list.
        /// </summary>
        public async Task<List<BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO>> KiemTraBanGhiMoi_KH_DinhDuong(decimal DanhSachTreDinhDuongId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = "SElECT * FROM TIN_NHAN_MOI_UONG_VTM_A WHERE IS_ACTIVE = 0 and DANH_SACH_DINH_DUONG_ID = :DanhSachTreDinhDuongId";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("DanhSachTreDinhDuongId", DanhSachTreDinhDuongId);

                var result = (await connection.QueryAsync<BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO>(query, dynamicParameters)).ToList();
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Resolves the list rows through DANH_SACH_TRE_DINH_DUONG instead of taking a list id
        /// directly. Example: kehoachdd = 5 and doituong_id = 9 first collect every
        /// DANH_SACH_TRE_DINH_DUONG_ID whose plan is 5 and subject is 9. The query then returns the
        /// active vitamin A messages attached to any of them. The subquery does not check IS_ACTIVE
        /// on the list rows, so messages on inactive list rows are included too.
        /// </summary>
        public async Task<List<BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO>> KiemTraBanGhiMoiUong(decimal kehoachdd, decimal doituong_id)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = @" SELECT *
                                    FROM TIN_NHAN_MOI_UONG_VTM_A
                                    WHERE IS_ACTIVE = 0
                                    AND DANH_SACH_DINH_DUONG_ID IN
                                      (SELECT b.DANH_SACH_TRE_DINH_DUONG_ID
                                      FROM DANH_SACH_TRE_DINH_DUONG b
                                      WHERE b.KE_HOACH_DINH_DUONG_ID = :kehoachdd
                                      AND b.DOI_TUONG_ID = :doituong_id
                                      ) ";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("kehoachdd", kehoachdd);
                dynamicParameters.Add("doituong_id", doituong_id);

                var result = (await connection.QueryAsync<BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO>(query, dynamicParameters)).ToList();
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Synchronous, unlike the other reads. COUNT(*) always yields exactly one row, so
        /// QueryFirst never throws for "no rows" here, and 0 means nothing matched. A row counts
        /// only when both the plan and the list row are active and the list row has DA_MOI_TIEM =
        /// 1. Example: plan 5, subject 9 with one such row returns 1, and if that row's DA_MOI_TIEM
        /// is 0 it returns 0.
        /// </summary>
        public int KiemTraDoiTuongDaDuocMoiTiemChua(decimal makehoach, decimal doituongid)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = @" SELECT COUNT(*) FROM DANH_SACH_TRE_DINH_DUONG ds
                            JOIN KE_HOACH_DINH_DUONG kh on ds.KE_HOACH_DINH_DUONG_ID = kh.KE_HOACH_DINH_DUONG_ID
                            where
                            kh.KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID
                            and ds.DOI_TUONG_ID = :DOI_TUONG_ID
                            and kh.IS_ACTIVE = 0
                            and ds.IS_ACTIVE = 0
                            and ds.DA_MOI_TIEM = 1 ";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("KE_HOACH_DINH_DUONG_ID", makehoach);
                dynamicParameters.Add("DOI_TUONG_ID", doituongid);

                // The result is the raw count, not a flag. Callers that test for "already done"
                // should compare with 0, since a subject listed twice in one plan gives 2.
                var result = connection.QueryFirst<int>(query, dynamicParameters);
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Matches on both the list id and the exact SO_DIEN_THOAI string, any status. The phone is
        /// compared as stored, so the same number written with different spacing or prefix does not
        /// match. Returns null when no active row matches.
        /// </summary>
        public async Task<BIZ.DichVuTinNhan.TinNhanMoiTiemBO> KiemTraBanGhiMoiTiemTheoSDT(decimal DanhSachTreTiemId, string SoDienThoai)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = "SElECT * FROM TIN_NHAN_MOI_TIEM WHERE IS_ACTIVE = 0 and DANH_SACH_TRE_TIEM_ID = :dsttId and SO_DIEN_THOAI = :soDienThoai";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("dsttId", DanhSachTreTiemId);
                dynamicParameters.Add("soDienThoai", SoDienThoai);

                var result = await connection.QueryFirstOrDefaultAsync<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>(query, dynamicParameters);
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Vitamin A counterpart of KiemTraBanGhiMoiTiemTheoSDT. Despite its parameter name, the
        /// first argument is matched against DANH_SACH_DINH_DUONG_ID. It returns the first active
        /// row for that id and exact phone string, or null.
        /// </summary>
        public async Task<BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO> KiemTraBanGhiMoiUongVTMTheoSDT(decimal DanhSachTreTiemId, string SoDienThoai)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = "SElECT * FROM TIN_NHAN_MOI_UONG_VTM_A WHERE IS_ACTIVE = 0 and DANH_SACH_DINH_DUONG_ID = :dsttId and SO_DIEN_THOAI = :soDienThoai";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("dsttId", DanhSachTreTiemId);
                dynamicParameters.Add("soDienThoai", SoDienThoai);

                var result = await connection.QueryFirstOrDefaultAsync<BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO>(query, dynamicParameters);
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Looks up by subject and phone instead of by list row, so it can find an active message
        /// from any list the subject belongs to, of any status. Returns the first match or null.
        /// </summary>
        public async Task<BIZ.DichVuTinNhan.TinNhanMoiTiemBO> KiemTraBanGhiMoiTiemTheoDoiTuongVaSDT(decimal DoiTuongId, string SoDienThoai)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = "SElECT * FROM TIN_NHAN_MOI_TIEM WHERE IS_ACTIVE = 0 and DOI_TUONG_ID = :doiTuongId and SO_DIEN_THOAI = :soDienThoai";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("doiTuongId", DoiTuongId);
                dynamicParameters.Add("soDienThoai", SoDienThoai);

                var result = await connection.QueryFirstOrDefaultAsync<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>(query, dynamicParameters);
                connection.Close();
                return result;
            }
        }
        /// <summary>
        /// ngày mom ca 3 giờ chiều vì ca 3 tiếp nhập vào ngày mai
        /// </summary>
        public async Task<List<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>> GetDsTinNhanChuaGui(int LimitNumber)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Only TRANG_THAI = 0 rows are picked up here. The vitamin A variant,
                // GetDsTinNhanChuaGui_UongVitaminA, also takes status 2.
                string query = "SElECT * FROM TIN_NHAN_MOI_TIEM WHERE IS_ACTIVE = 0 and TRANG_THAI IN (0) ";

                DynamicParameters dynamicParameters = new DynamicParameters();

                // The lower bound depends on the server's current hour. Example for today D:
                // before 08:00 the window starts at midnight of D inclusive, and from 15:00 it
                // starts strictly after midnight of D. Between 08:00 and 14:59 there is no lower
                // bound, so any older unsent row within the end bound qualifies.
                if (DateTime.Now.Hour < 8)
                {
                    query += " and NGAY_DU_DINH_TIEM >= TRUNC(:startDate)";
                }
                else if (DateTime.Now.Hour >= 15)
                {
                    // The strict > excludes a planned value of exactly midnight of D, while the >=
                    // used before 08:00 includes it. Whether this drops all of day D depends on
                    // whether the stored values carry a time part.
                    query += " and NGAY_DU_DINH_TIEM > TRUNC(:startDate) ";
                }
                // endDate is D+1, so TRUNC(:endDate) + 1 is midnight of D+2, and the exclusive <
                // keeps planned times up to the end of D+1. Rows whose NOI_DUNG contains "Covid"
                // are never returned. The LIKE is case-sensitive by default in Oracle, so "covid"
                // or "COVID" still passes.
                query += " and NGAY_DU_DINH_TIEM < TRUNC(:endDate) + 1 and  ROWNUM <= :limitNumber and noi_dung not like '%Covid%'";
                // Both dates are bound with their time part cut off. TRUNC on them therefore
                // changes nothing and exists only to keep the SQL comparisons day-based.
                dynamicParameters.Add("startDate", DateTime.Now.Date);
                dynamicParameters.Add("endDate", DateTime.Now.Date.AddDays(1));
                // ROWNUM is assigned in Oracle before ORDER BY is applied. So LimitNumber caps the
                // set of matching rows first, and only that set is then sorted by NGAY_TAO.
                dynamicParameters.Add("limitNumber", LimitNumber);
                query += "  ORDER BY NGAY_TAO ";
                var result = await connection.QueryAsync<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>(query, dynamicParameters);

                connection.Close();
                return result.ToList();
            }
        }

        /// <summary>
        /// Takes TRANG_THAI 0 and 2, plus every active row whose planned date falls on currentDate,
        /// with no row limit. The comparison is against TRUNC(NGAY_DU_DINH_TIEM), so currentDate
        /// must carry no time part. For example, passing DateTime.Now at 10:30 matches nothing,
        /// while DateTime.Today matches the whole day.
        /// </summary>
        public async Task<List<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>> GetDsTinNhanChuaGuiHomNay(DateTime currentDate)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = @"SElECT * FROM TIN_NHAN_MOI_TIEM WHERE IS_ACTIVE = 0 and TRANG_THAI IN (0,2)
                                and TRUNC(NGAY_DU_DINH_TIEM) = :currentDate
                                ORDER BY NGAY_TAO ";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("currentDate", currentDate);

                var result = await connection.QueryAsync<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>(query, dynamicParameters);

                connection.Close();
                return result.ToList();
            }
        }
        /// <summary>
        /// Returns every row with TRANG_THAI = 1 in the table, with no IS_ACTIVE filter, no date
        /// bound and no limit. Soft-deleted rows are included, and the result grows with the table.
        /// </summary>
        public async Task<List<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>> GetDsTinNhanDaGui()
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = @"SElECT * FROM TIN_NHAN_MOI_TIEM WHERE TRANG_THAI = 1";

                var result = await connection.QueryAsync<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>(query);

                connection.Close();
                return result.ToList();
            }
        }
        /// <summary>
        /// Both ends are inclusive and compared to the truncated planned date, with no IS_ACTIVE or
        /// status filter. Example: 1st to 3rd at midnight returns rows planned on the 1st, 2nd and
        /// 3rd. A startDate of the 1st at 10:00 drops the 1st, because its truncated midnight is
        /// earlier than 10:00.
        /// </summary>
        public async Task<List<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>> GetDsTinNhanTheoKhoangThoiGian(DateTime startDate, DateTime endDate)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = @"SElECT * FROM TIN_NHAN_MOI_TIEM WHERE  TRUNC(NGAY_DU_DINH_TIEM) >= :startDate and TRUNC(NGAY_DU_DINH_TIEM) <= :endDate
                                ORDER BY NGAY_TAO ";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("startDate", startDate);
                dynamicParameters.Add("endDate", endDate);

                var result = await connection.QueryAsync<BIZ.DichVuTinNhan.TinNhanMoiTiemBO>(query, dynamicParameters);

                connection.Close();
                return result.ToList();
            }
        }

        #endregion
        #region insert
        /// <summary>
        /// Inserts one row through the EF context rather than a Dapper connection.
        /// TIN_NHAN_MOI_TIEM_ID is not supplied, so its value comes from the database side. Every
        /// other listed column is taken from the object as is, including status and IS_ACTIVE.
        /// </summary>
        public void InsertOne(BIZ.DichVuTinNhan.TinNhanMoiTiemBO tinNhanMoiTiem)
        {
            string query = @"INSERT INTO tin_nhan_moi_tiem (
                                        doi_tuong_id,
                                        noi_dung,
                                        nguoi_tao,
                                        co_so_tao,
                                        ngay_tao,
                                        trang_thai,
                                        is_active,
                                        so_dien_thoai,
                                        noi_dung_en,
                                        thoi_gian_gui,
                                        ngay_du_dinh_tiem,
                                        danh_sach_tre_tiem_id
                                    ) VALUES (
                                        :doiTuongId,
                                        :noiDung,
                                        :nguoiTao,
                                        :coSoTao,
                                        :ngayTao,
                                        :trangThai,
                                        :isActive,
                                        :soDienThoai,
                                        :noiDungEN,
                                        :thoiGianGui,
                                        :ngayDuDinhTiem,
                                        :danhSachTreTiemId
                                    )";

            // The parameters are added in the same order as the placeholders appear in the SQL.
            // Keeping that alignment when columns are added or removed keeps binding correct
            // whether the provider binds by name or by position.
            List<OracleParameter> dynamicParameters = new List<OracleParameter>();
            dynamicParameters.Add(new OracleParameter("doiTuongId", tinNhanMoiTiem.DOI_TUONG_ID));
            dynamicParameters.Add(new OracleParameter("noiDung", tinNhanMoiTiem.NOI_DUNG));
            dynamicParameters.Add(new OracleParameter("nguoiTao", tinNhanMoiTiem.NGUOI_TAO));
            dynamicParameters.Add(new OracleParameter("coSoTao", tinNhanMoiTiem.CO_SO_TAO));
            dynamicParameters.Add(new OracleParameter("ngayTao", tinNhanMoiTiem.NGAY_TAO));
            dynamicParameters.Add(new OracleParameter("trangThai", tinNhanMoiTiem.TRANG_THAI));
            dynamicParameters.Add(new OracleParameter("isActive", tinNhanMoiTiem.IS_ACTIVE));
            dynamicParameters.Add(new OracleParameter("soDienThoai", tinNhanMoiTiem.SO_DIEN_THOAI));
            dynamicParameters.Add(new OracleParameter("noiDungEN", tinNhanMoiTiem.NOI_DUNG_EN));
            dynamicParameters.Add(new OracleParameter("thoiGianGui", tinNhanMoiTiem.THOI_GIAN_GUI));
            dynamicParameters.Add(new OracleParameter("ngayDuDinhTiem", tinNhanMoiTiem.NGAY_DU_DINH_TIEM));
            dynamicParameters.Add(new OracleParameter("danhSachTreTiemId", tinNhanMoiTiem.DANH_SACH_TRE_TIEM_ID));

            // ExecuteSqlCommand runs the statement at once on the context's connection; it does
            // not wait for a SaveChanges call.
            context.Database.ExecuteSqlCommand(query, dynamicParameters.ToArray());
        }
        /// <summary>
        /// Single-row insert into TIN_NHAN_MOI_UONG_VTM_A. It follows the same pattern and
        /// parameter ordering as InsertOne, with NGAY_DU_DINH_UONG and DANH_SACH_DINH_DUONG_ID in
        /// place of the vaccination columns.
        /// </summary>
        public void InsertOneUong(BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO tinNhanMoiTiem)
        {
            string query = @"INSERT INTO TIN_NHAN_MOI_UONG_VTM_A (
                                        doi_tuong_id,
                                        noi_dung,
                                        nguoi_tao,
                                        co_so_tao,
                                        ngay_tao,
                                        trang_thai,
                                        is_active,
                                        so_dien_thoai,
                                        noi_dung_en,
                                        thoi_gian_gui,
                                        NGAY_DU_DINH_UONG,
                                        DANH_SACH_DINH_DUONG_ID
                                    ) VALUES (
                                        :doiTuongId,
                                        :noiDung,
                                        :nguoiTao,
                                        :coSoTao,
                                        :ngayTao,
                                        :trangThai,
                                        :isActive,
                                        :soDienThoai,
                                        :noiDungEN,
                                        :thoiGianGui,
                                        :NGAY_DU_DINH_UONG,
                                        :DANH_SACH_DINH_DUONG_ID
                                    )";

            List<OracleParameter> dynamicParameters = new List<OracleParameter>();
            dynamicParameters.Add(new OracleParameter("doiTuongId", tinNhanMoiTiem.DOI_TUONG_ID));
            dynamicParameters.Add(new OracleParameter("noiDung", tinNhanMoiTiem.NOI_DUNG));
            dynamicParameters.Add(new OracleParameter("nguoiTao", tinNhanMoiTiem.NGUOI_TAO));
            dynamicParameters.Add(new OracleParameter("coSoTao", tinNhanMoiTiem.CO_SO_TAO));
            dynamicParameters.Add(new OracleParameter("ngayTao", tinNhanMoiTiem.NGAY_TAO));
            dynamicParameters.Add(new OracleParameter("trangThai", tinNhanMoiTiem.TRANG_THAI));
            dynamicParameters.Add(new OracleParameter("isActive", tinNhanMoiTiem.IS_ACTIVE));
            dynamicParameters.Add(new OracleParameter("soDienThoai", tinNhanMoiTiem.SO_DIEN_THOAI));
            dynamicParameters.Add(new OracleParameter("noiDungEN", tinNhanMoiTiem.NOI_DUNG_EN));
            dynamicParameters.Add(new OracleParameter("thoiGianGui", tinNhanMoiTiem.THOI_GIAN_GUI));
            dynamicParameters.Add(new OracleParameter("NGAY_DU_DINH_UONG", tinNhanMoiTiem.NGAY_DU_DINH_UONG));
            dynamicParameters.Add(new OracleParameter("DANH_SACH_DINH_DUONG_ID", tinNhanMoiTiem.DANH_SACH_DINH_DUONG_ID));

            context.Database.ExecuteSqlCommand(query, dynamicParameters.ToArray());
        }

        /// <summary>
        /// Inserts the whole list in one round trip using array binding. Each parameter holds one
        /// array, and element i of every array forms row i. It uses its own OracleHelper
        /// connection, separate from both context and GetDbConnection.
        /// </summary>
        public void insertDb_tin_nhan_moi_tiem(List<BIZ.DichVuTinNhan.TinNhanMoiTiemBO> data)
        {
            OracleHelper _oraSqlTool = new OracleHelper();
            try
            {
                // The connection is opened before the try body builds anything. The finally block
                // then closes it whether the insert succeeds or throws.
                _oraSqlTool.OpenConnection();
                string query = @"
                    INSERT INTO tin_nhan_moi_tiem (
                                doi_tuong_id,
                                noi_dung,
                                nguoi_tao,
                                co_so_tao,
                                ngay_tao,
                                trang_thai,
                                is_active,
                                so_dien_thoai,
                                noi_dung_en,
                                thoi_gian_gui,
                                ngay_du_dinh_tiem,
                                danh_sach_tre_tiem_id
                            ) VALUES (
                                :doiTuongId,
                                :noiDung,
                                :nguoiTao,
                                :coSoTao,
                                :ngayTao,
                                :trangThai,
                                :isActive,
                                :soDienThoai,
                                :noiDungEN,
                                :thoiGianGui,
                                :ngayDuDinhTiem,
                                :danhSachTreTiemId
                            )
                    ";


                // All twelve arrays are projected from the same list in the same order, so they
                // always have data.Count elements and stay row-aligned. Each parameter is given an
                // explicit OracleDbType because an array value alone does not tell the provider
                // the column type. NOI_DUNG is sent as NVarchar2, while NOI_DUNG_EN and the phone
                // use Varchar2.
                List<OracleParameter> pAramsLst = new List<OracleParameter>()
                {
new OracleParameter("doiTuongId", OracleDbType.Decimal, data.Select(o => o.DOI_TUONG_ID).ToArray() ,ParameterDirection.Input),
new OracleParameter("noiDung", OracleDbType.NVarchar2, data.Select(o => o.NOI_DUNG).ToArray() , ParameterDirection.Input),
new OracleParameter("nguoiTao", OracleDbType.Decimal, data.Select(o => o.NGUOI_TAO).ToArray() , ParameterDirection.Input),
new OracleParameter("coSoTao", OracleDbType.Decimal, data.Select(o => o.CO_SO_TAO).ToArray() , ParameterDirection.Input),
new OracleParameter("ngayTao", OracleDbType.Date, data.Select(o => o.NGAY_TAO).ToArray() , ParameterDirection.Input),
new OracleParameter("trangThai", OracleDbType.Int16, data.Select(o => o.TRANG_THAI).ToArray() , ParameterDirection.Input),
new OracleParameter("isActive", OracleDbType.Int16, data.Select(o => o.IS_ACTIVE).ToArray() , ParameterDirection.Input),
new OracleParameter("soDienThoai", OracleDbType.Varchar2, data.Select(o => o.SO_DIEN_THOAI).ToArray() , ParameterDirection.Input),
new OracleParameter("noiDungEN", OracleDbType.Varchar2, data.Select(o => o.NOI_DUNG_EN).ToArray() , ParameterDirection.Input),
new OracleParameter("thoiGianGui", OracleDbType.Date, data.Select(o => o.THOI_GIAN_GUI).ToArray() , ParameterDirection.Input),
new OracleParameter("ngayDuDinhTiem", OracleDbType.Date, data.Select(o => o.NGAY_DU_DINH_TIEM).ToArray() , ParameterDirection.Input),
new OracleParameter("danhSachTreTiemId", OracleDbType.Decimal, data.Select(o => o.DANH_SACH_TRE_TIEM_ID).ToArray() , ParameterDirection.Input),
                };
                // data.Count is passed as the number of rows to bind. If the list and the arrays
                // ever differed in length, rows would be cut short or misaligned, so the arrays
                // must stay projected from this same list.
                _oraSqlTool.ExecuteSqlBatch(query, pAramsLst, data.Count);
                return;
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown with throw, which keeps the original
                // stack trace. The caller still sees the failure after it has been written to the
                // log.
                log.Error(ex);
                throw;
            }
            finally
            {
                // Runs after both the return and the rethrow, so the helper's connection is
                // released on every path.
                _oraSqlTool.CloseConnection();
            }
        }

        /// <summary>
        /// This is the vitamin A batch insert. It follows the same rules as
        /// insertDb_tin_nhan_moi_tiem: parallel arrays of length data.Count, and errors that are
        /// logged and rethrown.
        /// </summary>
        public void insertDb_tin_nhan_moi_uong(List<BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO> data)
        {
            OracleHelper _oraSqlTool = new OracleHelper();
            try
            {
                _oraSqlTool.OpenConnection();
                string query = @"
                    INSERT INTO TIN_NHAN_MOI_UONG_VTM_A (
                                        doi_tuong_id,
                                        noi_dung,
                                        nguoi_tao,
                                        co_so_tao,
                                        ngay_tao,
                                        trang_thai,
                                        is_active,
                                        so_dien_thoai,
                                        noi_dung_en,
                                        thoi_gian_gui,
                                        NGAY_DU_DINH_UONG,
                                        DANH_SACH_DINH_DUONG_ID
                                    ) VALUES (
                                        :doiTuongId,
                                        :noiDung,
                                        :nguoiTao,
                                        :coSoTao,
                                        :ngayTao,
                                        :trangThai,
                                        :isActive,
                                        :soDienThoai,
                                        :noiDungEN,
                                        :thoiGianGui,
                                        :NGAY_DU_DINH_UONG,
                                        :DANH_SACH_DINH_DUONG_ID
                                    )";


                // Same array-binding layout as the vaccination batch. The last two parameters are
                // NGAY_DU_DINH_UONG and DANH_SACH_DINH_DUONG_ID, whose names match the
                // placeholders in this statement.
                List<OracleParameter> pAramsLst = new List<OracleParameter>()
                {
new OracleParameter("doiTuongId", OracleDbType.Decimal, data.Select(o => o.DOI_TUONG_ID).ToArray() ,ParameterDirection.Input),
new OracleParameter("noiDung", OracleDbType.NVarchar2, data.Select(o => o.NOI_DUNG).ToArray() , ParameterDirection.Input),
new OracleParameter("nguoiTao", OracleDbType.Decimal, data.Select(o => o.NGUOI_TAO).ToArray() , ParameterDirection.Input),
new OracleParameter("coSoTao", OracleDbType.Decimal, data.Select(o => o.CO_SO_TAO).ToArray() , ParameterDirection.Input),
new OracleParameter("ngayTao", OracleDbType.Date, data.Select(o => o.NGAY_TAO).ToArray() , ParameterDirection.Input),
new OracleParameter("trangThai", OracleDbType.Int16, data.Select(o => o.TRANG_THAI).ToArray() , ParameterDirection.Input),
new OracleParameter("isActive", OracleDbType.Int16, data.Select(o => o.IS_ACTIVE).ToArray() , ParameterDirection.Input),
new OracleParameter("soDienThoai", OracleDbType.Varchar2, data.Select(o => o.SO_DIEN_THOAI).ToArray() , ParameterDirection.Input),
new OracleParameter("noiDungEN", OracleDbType.Varchar2, data.Select(o => o.NOI_DUNG_EN).ToArray() , ParameterDirection.Input),
new OracleParameter("thoiGianGui", OracleDbType.Date, data.Select(o => o.THOI_GIAN_GUI).ToArray() , ParameterDirection.Input),
new OracleParameter("NGAY_DU_DINH_UONG", OracleDbType.Date, data.Select(o => o.NGAY_DU_DINH_UONG).ToArray() , ParameterDirection.Input),
new OracleParameter("DANH_SACH_DINH_DUONG_ID", OracleDbType.Decimal, data.Select(o => o.DANH_SACH_DINH_DUONG_ID).ToArray() , ParameterDirection.Input),
                };
                _oraSqlTool.ExecuteSqlBatch(query, pAramsLst, data.Count);
                return;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
            finally
            {
                _oraSqlTool.CloseConnection();
            }
        }
        #endregion

        /// <summary>
        /// Overwrites every column of the row identified by TIN_NHAN_MOI_TIEM_ID with the object's
        /// values, including NGAY_TAO and IS_ACTIVE. A caller must start from a fully loaded row,
        /// for example from FindByID, or unset properties will write nulls over stored data.
        /// </summary>
        public void UpdateOne(BIZ.DichVuTinNhan.TinNhanMoiTiemBO tinNhanMoiTiem)
        {
            // No Open call is made here: Dapper's Execute opens a closed connection itself for the
            // command and closes it again.
            using (IDbConnection connection = GetDbConnection())
            {
                string query = @"UPDATE tin_nhan_moi_tiem SET
                                        doi_tuong_id = :doiTuongId,
                                        noi_dung = :noiDung,
                                        nguoi_tao = :nguoiTao,
                                        co_so_tao = :coSoTao,
                                        ngay_tao = :ngayTao,
                                        trang_thai = :trangThai,
                                        is_active = :isActive,
                                        so_dien_thoai = :soDienThoai,
                                        noi_dung_en = :noiDungEN,
                                        thoi_gian_gui = :thoiGianGui,
                                        ngay_du_dinh_tiem = :ngayDuDinhTiem,
                                        danh_sach_tre_tiem_id = :danhSachTreTiemId
                                    WHERE tin_nhan_moi_tiem_id = :tinNhanMoiTiemId";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("doiTuongId", tinNhanMoiTiem.DOI_TUONG_ID);
                dynamicParameters.Add("noiDung", tinNhanMoiTiem.NOI_DUNG);
                dynamicParameters.Add("nguoiTao", tinNhanMoiTiem.NGUOI_TAO);
                dynamicParameters.Add("coSoTao", tinNhanMoiTiem.CO_SO_TAO);
                dynamicParameters.Add("ngayTao", tinNhanMoiTiem.NGAY_TAO);
                dynamicParameters.Add("trangThai", tinNhanMoiTiem.TRANG_THAI);
                dynamicParameters.Add("isActive", tinNhanMoiTiem.IS_ACTIVE);
                dynamicParameters.Add("soDienThoai", tinNhanMoiTiem.SO_DIEN_THOAI);
                dynamicParameters.Add("noiDungEN", tinNhanMoiTiem.NOI_DUNG_EN);
                dynamicParameters.Add("thoiGianGui", tinNhanMoiTiem.THOI_GIAN_GUI);
                dynamicParameters.Add("ngayDuDinhTiem", tinNhanMoiTiem.NGAY_DU_DINH_TIEM);
                dynamicParameters.Add("danhSachTreTiemId", tinNhanMoiTiem.DANH_SACH_TRE_TIEM_ID);
                // The WHERE clause uses only the primary key. An id that matches no row updates
                // nothing and raises no error, and the affected-row count from Execute is
                // discarded.
                dynamicParameters.Add("tinNhanMoiTiemId", tinNhanMoiTiem.TIN_NHAN_MOI_TIEM_ID);

                connection.Execute(query, dynamicParameters);
                connection.Close();
            }
        }

        /// <summary>
        /// Vitamin A counterpart of UpdateOne, keyed by TIN_NHAN_MOI_UONG_VTM_A_ID. It also
        /// replaces every listed column from the object, so the object must be complete.
        /// </summary>
        public void UpdateOneUong(BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO tinNhanMoiTiem)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                string query = @"UPDATE TIN_NHAN_MOI_UONG_VTM_A SET
                                        doi_tuong_id = :doiTuongId,
                                        noi_dung = :noiDung,
                                        nguoi_tao = :nguoiTao,
                                        co_so_tao = :coSoTao,
                                        ngay_tao = :ngayTao,
                                        trang_thai = :trangThai,
                                        is_active = :isActive,
                                        so_dien_thoai = :soDienThoai,
                                        noi_dung_en = :noiDungEN,
                                        thoi_gian_gui = :thoiGianGui,
                                        NGAY_DU_DINH_UONG = :NGAY_DU_DINH_UONG,
                                        DANH_SACH_DINH_DUONG_ID = :DANH_SACH_DINH_DUONG_ID
                                    WHERE TIN_NHAN_MOI_UONG_VTM_A_ID = :TIN_NHAN_MOI_UONG_VTM_A_ID";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("doiTuongId", tinNhanMoiTiem.DOI_TUONG_ID);
                dynamicParameters.Add("noiDung", tinNhanMoiTiem.NOI_DUNG);
                dynamicParameters.Add("nguoiTao", tinNhanMoiTiem.NGUOI_TAO);
                dynamicParameters.Add("coSoTao", tinNhanMoiTiem.CO_SO_TAO);
                dynamicParameters.Add("ngayTao", tinNhanMoiTiem.NGAY_TAO);
                dynamicParameters.Add("trangThai", tinNhanMoiTiem.TRANG_THAI);
                dynamicParameters.Add("isActive", tinNhanMoiTiem.IS_ACTIVE);
                dynamicParameters.Add("soDienThoai", tinNhanMoiTiem.SO_DIEN_THOAI);
                dynamicParameters.Add("noiDungEN", tinNhanMoiTiem.NOI_DUNG_EN);
                dynamicParameters.Add("thoiGianGui", tinNhanMoiTiem.THOI_GIAN_GUI);
                dynamicParameters.Add("NGAY_DU_DINH_UONG", tinNhanMoiTiem.NGAY_DU_DINH_UONG);
                dynamicParameters.Add("DANH_SACH_DINH_DUONG_ID", tinNhanMoiTiem.DANH_SACH_DINH_DUONG_ID);
                dynamicParameters.Add("TIN_NHAN_MOI_UONG_VTM_A_ID", tinNhanMoiTiem.TIN_NHAN_MOI_UONG_VTM_A_ID);

                connection.Execute(query, dynamicParameters);
                connection.Close();
            }
        }

        /// <summary>
        /// Soft-deletes every message of the list row regardless of TRANG_THAI, including rows with
        /// status 1. Afterwards the filtered reads in this class no longer return them, while
        /// GetDsTinNhanDaGui and GetDsTinNhanTheoKhoangThoiGian still do.
        /// </summary>
        public void DeleteByDanhSachTreTiemId(decimal danhSachTreTiemId)
        {
            string query = @"UPDATE tin_nhan_moi_tiem SET is_active = 1                                        
                                    WHERE danh_sach_tre_tiem_id = :danhSachTreTiemId";

            List<OracleParameter> dynamicParameters = new List<OracleParameter>();
            dynamicParameters.Add(new OracleParameter("danhSachTreTiemId", danhSachTreTiemId));
            context.Database.ExecuteSqlCommand(query, dynamicParameters.ToArray());
        }

        /// <summary>
        /// Replaces the old number only on rows in status 0 or 2. Rows in any other status keep the
        /// old number. It does not check IS_ACTIVE, so soft-deleted rows in those statuses are
        /// changed as well.
        /// </summary>
        public void CapNhatSoDienThoai(decimal doiTuongId, string soDienThoaiCu, string soDienThoaiMoi)
        {
            string query = @"UPDATE tin_nhan_moi_tiem SET
                                        so_dien_thoai = :soDienThoaiMoi
                                    WHERE doi_tuong_id = :doiTuongId and so_dien_thoai = :soDienThoaiCu and TRANG_THAI IN (0,2)";

            List<OracleParameter> dynamicParameters = new List<OracleParameter>();
            dynamicParameters.Add(new OracleParameter("soDienThoaiMoi", soDienThoaiMoi));
            dynamicParameters.Add(new OracleParameter("doiTuongId", doiTuongId));
            dynamicParameters.Add(new OracleParameter("soDienThoaiCu", soDienThoaiCu));

            context.Database.ExecuteSqlCommand(query, dynamicParameters.ToArray());
        }

        /// <summary>
        /// Soft-deletes only the subject's rows with this exact phone that are in status 0 or 2.
        /// Messages in other statuses for the same number stay active.
        /// </summary>
        public void XoaTinNhanChuaGui(decimal doiTuongId, string soDienThoai)
        {
            string query = @"UPDATE tin_nhan_moi_tiem SET
                                        is_active = 1         
                                    WHERE doi_tuong_id = :doiTuongId and so_dien_thoai = :soDienThoai and TRANG_THAI IN (0,2)";

            List<OracleParameter> dynamicParameters = new List<OracleParameter>();
            dynamicParameters.Add(new OracleParameter("doiTuongId", doiTuongId));
            dynamicParameters.Add(new OracleParameter("soDienThoai", soDienThoai));

            context.Database.ExecuteSqlCommand(query, dynamicParameters.ToArray());
        }

        /// <summary>
        /// Moves every row in the table from one status to another, with no filter on subject, date
        /// or IS_ACTIVE. Example: CapNhatTrangThai(2, 0) turns every status-2 row into status 0,
        /// making those rows eligible for GetDsTinNhanChuaGui, which reads only status 0.
        /// </summary>
        public void CapNhatTrangThai(short trangThaiCu, short trangThaiMoi)
        {
            string query = @"UPDATE tin_nhan_moi_tiem SET
                                        TRANG_THAI = :trangThaiMoi         
                                    WHERE TRANG_THAI = :trangThaiCu";

            List<OracleParameter> dynamicParameters = new List<OracleParameter>();
            dynamicParameters.Add(new OracleParameter("trangThaiMoi", trangThaiMoi));
            dynamicParameters.Add(new OracleParameter("trangThaiCu", trangThaiCu));

            context.Database.ExecuteSqlCommand(query, dynamicParameters.ToArray());
        }

        /// <summary>
        /// Vitamin A counterpart of GetDsTinNhanChuaGui. It takes status 0 and 2 and applies no
        /// content filter. It compares the truncated planned date to the bound dates instead of
        /// comparing the raw value.
        /// </summary>
        public async Task<List<BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO>> GetDsTinNhanChuaGui_UongVitaminA(int LimitNumber)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = "SElECT * FROM TIN_NHAN_MOI_UONG_VTM_A WHERE IS_ACTIVE = 0 and TRANG_THAI IN (0,2) ";

                DynamicParameters dynamicParameters = new DynamicParameters();

                // Example for today D: before 08:00 the window covers planned days D and D+1. From
                // 15:00 the strict > on the truncated date removes all of day D, leaving only D+1.
                // Between 08:00 and 14:59 there is no lower bound.
                if (DateTime.Now.Hour < 8)
                {
                    query += " and TRUNC(NGAY_DU_DINH_UONG) >= :startDate ";
                }
                else if (DateTime.Now.Hour >= 15)
                {
                    query += " and TRUNC(NGAY_DU_DINH_UONG) > :startDate ";
                }
                // endDate is D+1 and the test is <= on a truncated date, so the last day included
                // is D+1. This matches the end of the vaccination window, which uses an exclusive
                // bound one day later.
                query += " and TRUNC(NGAY_DU_DINH_UONG) <= :endDate and  ROWNUM <= :limitNumber ";
                dynamicParameters.Add("startDate", DateTime.Now.Date);
                dynamicParameters.Add("endDate", DateTime.Now.Date.AddDays(1));
                dynamicParameters.Add("limitNumber", LimitNumber);
                // As in the vaccination query, ROWNUM limits the matching rows before this ORDER
                // BY sorts them, so the sort applies only to the capped set.
                query += "  ORDER BY NGAY_TAO ";
                var result = await connection.QueryAsync<BIZ.DichVuTinNhan.TinNhanMoiUongVitaminABO>(query, dynamicParameters);

                connection.Close();
                return result.ToList();
            }
        }
    }
}
