/*
 * Reads and writes messaging service packages, which are the DICH_VU rows whose LOAI_DICH_VU
 * equals ENUM_LOAI_DICH_VU.TIN_NHAN, and looks up registrations, SMS subscriptions and agents for
 * the rest of the partial class. Every method opens its own connection from GetDbConnection, runs
 * one parameterized Dapper statement and closes it, so no state is shared between calls.
 * Throughout, IS_ACTIVE = 0 marks a live row and XoaDichVuTinNhan soft-deletes by setting it to 1.
 * The private lookups return null when nothing matches. The public methods throw
 * UserFriendlyException when a lookup finds nothing or a write affects no rows.
 * ThemMoiDichVuTinNhan must call MaDichVuTinNhanDaTonTai before it inserts.
 */
using Business.CommonBusiness.DichVuTCDV;
using Business.Exceptions;
using DAL;
using Dapper;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<object>
    {
        #region Private Methods
        /// <summary>
        /// Returns a live registration for this object code, notification phone and agent that has
        /// not yet expired, or null. The test NGAY_HET_HAN + 1 &gt; sysdate keeps the row valid for
        /// one extra day: an expiry of 10 Jan 00:00 still matches until 11 Jan 00:00. With no ORDER
        /// BY, QueryFirstOrDefault takes whichever matching row the database returns first.
        /// </summary>
        private TcdvDichVuDangKyBO GetDichVuDangKy(string maDoiTuong, string soDienThoai, decimal daiLyId)
        {
            string sql = @"SELECT DICH_VU_DANG_KY_ID AS DichVuDangKyId,
                              DOI_TUONG_ID            AS DoiTuongId,
                              MA_DOI_TUONG            AS MaDoiTuong,
                              DICH_VU_ID              AS DichVuId,
                              NGAY_BAT_DAU            AS NgayBatDau,
                              NGAY_HET_HAN            AS NgayHetHan,
                              DIEN_THOAI_NHAN_TIN     AS DienThoaiNhanTin,
                              LOAI_VI                 AS LoaiVi
                            FROM TCDV_DICH_VU_DANG_KY
                            WHERE IS_ACTIVE      = 0
                            AND NGAY_HET_HAN + 1 > sysdate
                            AND MA_DOI_TUONG     = :MaDoiTuong
                            AND DIEN_THOAI_NHAN_TIN    = :SoDienThoai 
                            AND DAI_LY_ID = :DaiLyId";
            // Bind names must match the :MaDoiTuong, :SoDienThoai and :DaiLyId placeholders in the
            // SQL.
            var parameters = new DynamicParameters();
            parameters.Add("MaDoiTuong", maDoiTuong);
            parameters.Add("SoDienThoai", soDienThoai);
            parameters.Add("DaiLyId", daiLyId);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                TcdvDichVuDangKyBO dt = conn.QueryFirstOrDefault<TcdvDichVuDangKyBO>(sql, parameters);
                conn.Close();
                return dt;
            }
        }
        /// <summary>
        /// Applies the same live-and-unexpired filter as GetDichVuDangKy, but to TCDV_THUE_BAO_SMS,
        /// and maps the result into the registration type. TCDV_THUE_BAO_SMS_ID lands in
        /// DichVuDangKyId and SO_DIEN_THOAI lands in DienThoaiNhanTin. LoaiVi is not selected, so
        /// it keeps its default value. Returns null when no subscription matches.
        /// </summary>
        private TcdvDichVuDangKyBO GetThueBaoSMS(string maDoiTuong, string soDienThoai, decimal daiLyId)
        {
            string sql = @"SELECT TCDV_THUE_BAO_SMS_ID AS DichVuDangKyId,
                              DOI_TUONG_ID            AS DoiTuongId,
                              MA_DOI_TUONG            AS MaDoiTuong,
                              DICH_VU_ID              AS DichVuId,
                              NGAY_BAT_DAU            AS NgayBatDau,
                              NGAY_HET_HAN            AS NgayHetHan,
                              SO_DIEN_THOAI     AS DienThoaiNhanTin
                            FROM TCDV_THUE_BAO_SMS
                            WHERE IS_ACTIVE      = 0
                            AND NGAY_HET_HAN + 1 > sysdate
                            AND MA_DOI_TUONG     = :MaDoiTuong
                            AND SO_DIEN_THOAI    = :SoDienThoai 
                            AND DAI_LY_ID = :DaiLyId";
            var parameters = new DynamicParameters();
            parameters.Add("MaDoiTuong", maDoiTuong);
            parameters.Add("SoDienThoai", soDienThoai);
            parameters.Add("DaiLyId", daiLyId);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                TcdvDichVuDangKyBO dt = conn.QueryFirstOrDefault<TcdvDichVuDangKyBO>(sql, parameters);
                conn.Close();
                return dt;
            }
        }
        /// <summary>
        /// Finds a live registration for this object code, phone and agent whose start date falls
        /// on today's calendar day. Trunc drops the time of day on both sides, so a start at 23:59
        /// today still matches. The expiry date is not checked here. Returns null when there is no
        /// registration from today.
        /// </summary>
        private TcdvDichVuDangKyBO KiemTraDVDKDaDKTrongNgayChua(string maDoiTuong, string soDienThoai, decimal daiLyId)
        {
            string sql = @"SELECT DICH_VU_DANG_KY_ID AS DichVuDangKyId,
                              DOI_TUONG_ID            AS DoiTuongId,
                              MA_DOI_TUONG            AS MaDoiTuong,
                              DICH_VU_ID              AS DichVuId,
                              NGAY_BAT_DAU            AS NgayBatDau,
                              NGAY_HET_HAN            AS NgayHetHan,
                              DIEN_THOAI_NHAN_TIN     AS DienThoaiNhanTin,
                              LOAI_VI                 AS LoaiVi
                            FROM TCDV_DICH_VU_DANG_KY
                            WHERE IS_ACTIVE      = 0
                            AND Trunc(NGAY_BAT_DAU) = Trunc(sysdate)
                            AND MA_DOI_TUONG     = :MaDoiTuong
                            AND DIEN_THOAI_NHAN_TIN    = :SoDienThoai 
                            AND DAI_LY_ID = :DaiLyId";
            var parameters = new DynamicParameters();
            parameters.Add("MaDoiTuong", maDoiTuong);
            parameters.Add("SoDienThoai", soDienThoai);
            parameters.Add("DaiLyId", daiLyId);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                TcdvDichVuDangKyBO dt = conn.QueryFirstOrDefault<TcdvDichVuDangKyBO>(sql, parameters);
                conn.Close();
                return dt;
            }
        }

        /// <summary>
        /// Unlike GetThueBaoSMS, this lookup has no date filter, so it returns a live subscription
        /// even after it has expired. The columns carry no aliases, so filling TcdvThueBaoSmsBO
        /// depends on Dapper matching these raw column names to its members.
        /// </summary>
        private TcdvThueBaoSmsBO GetTCDVThueBaoSMS(string maDoiTuong, string soDienThoai, decimal daiLyId)
        {
            string sql = @" SELECT TCDV_THUE_BAO_SMS_ID,
                                  DOI_TUONG_ID,
                                  MA_DOI_TUONG,
                                  DICH_VU_ID,
                                  NGAY_BAT_DAU,
                                  NGAY_HET_HAN,
                                  SO_DIEN_THOAI,
                                  DAI_LY_ID
                            FROM TCDV_THUE_BAO_SMS
                            WHERE IS_ACTIVE      = 0
                            AND MA_DOI_TUONG     = :MaDoiTuong
                            AND SO_DIEN_THOAI    = :SoDienThoai 
                            AND DAI_LY_ID = :DaiLyId";
            var parameters = new DynamicParameters();
            parameters.Add("MaDoiTuong", maDoiTuong);
            parameters.Add("SoDienThoai", soDienThoai);
            parameters.Add("DaiLyId", daiLyId);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                TcdvThueBaoSmsBO dt = conn.QueryFirstOrDefault<TcdvThueBaoSmsBO>(sql, parameters);
                conn.Close();
                return dt;
            }
        }

        /// <summary>
        /// Returns the first live agent attached to the given site id, with both account balances,
        /// or null if there is none.
        /// </summary>
        private TcdvDaiLyBO GetDaiLyByCoSoId(decimal coSoId)
        {
            string sql = @"SELECT DAI_LY_ID   AS DaiLyId,
                                    CO_SO_ID         AS CoSoId,
                                    MA_DAI_LY        AS MaDaiLy,
                                    SO_DIEN_THOAI    AS SoDienThoai,
                                    TRANG_THAI       AS TrangThai,
                                    NGAY_TAO         AS NgayTao,
                                    NGUOI_TAO        AS NguoiTao,
                                    NGAY_SUA         AS NgaySua,
                                    NGUOI_SUA        AS NguoiSua,
                                    MA_CONG_TAC_VIEN AS MaCongTacVien,
                                    SO_DU_TAI_KHOAN  AS SoDuTaiKhoan,
                                    SO_DU_TAI_KHOAN_VTPAY as SoDuTaiKhoanVtpay
                                FROM TCDV_DAI_LY
                                WHERE CO_SO_ID = :CoSoId
                                AND IS_ACTIVE  = 0 ";
            var parameters = new DynamicParameters();
            parameters.Add("CoSoId", coSoId);

            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                TcdvDaiLyBO dichVu = conn.QueryFirstOrDefault<TcdvDaiLyBO>(sql, parameters);
                conn.Close();
                return dichVu;
            }
        }

        /// <summary>
        /// COUNT always yields exactly one row, so QueryFirstOrDefault never falls back to its
        /// default here. The method returns true only when exactly one live messaging package has
        /// this code. Zero matches gives false, and so do two or more duplicates.
        /// </summary>
        private bool KiemTraGoiCuocHopLe(string MaGoiCuoc)
        {
            string sql = "SELECT COUNT(1) FROM DICH_VU WHERE MA_DICH_VU = :MaDichVu AND LOAI_DICH_VU = :LoaiDichVu AND IS_ACTIVE = 0";
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                var dt = conn.QueryFirstOrDefault<int>(sql, new { MaDichVu = MaGoiCuoc, LoaiDichVu = (int)ENUM_LOAI_DICH_VU.TIN_NHAN });
                conn.Close();
                return dt == 1;
            }
        }

        /// <summary>
        /// Loads a live messaging package by its code, or returns null. GIA_BAN and SO_TIN_NHAN are
        /// not selected, so GiaBan and SoTinNhan keep their default values on the result.
        /// </summary>
        private TcdvDichVuBO GetDichVu(string MaDichVu)
        {
            string sql = @"SELECT DICH_VU_ID AS DichVuId,
                                  MA_DICH_VU AS MaDichVu,
                                  TEN_DICH_VU AS TenDichVu,
                                  MO_TA AS MoTa,
                                  PHI_DICH_VU AS PhiDichVu,
                                  THOI_GIAN_NHAN AS ThoiGianNhan,
                                  LOAI_DICH_VU AS LoaiDichVu,
                                  DON_VI_THOI_GIAN AS DonViThoiGian
                                FROM DICH_VU
                                WHERE IS_ACTIVE = 0
                                AND LOAI_DICH_VU = :LoaiDichVu
                                AND MA_DICH_VU = :MaDichVu";
            var parameters = new DynamicParameters();
            parameters.Add("LoaiDichVu", (int)ENUM_LOAI_DICH_VU.TIN_NHAN);
            parameters.Add("MaDichVu", MaDichVu);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                TcdvDichVuBO dichVu = conn.QueryFirstOrDefault<TcdvDichVuBO>(sql, parameters);
                conn.Close();
                return dichVu;
            }
        }
        #endregion
        #region tin nhan
        /// <summary>
        /// Lists every live messaging package, sorted by name. Returns an empty list when there are
        /// none.
        /// </summary>
        public List<TcdvDichVuBO> GetDsDichVuTinNhan()
        {
            string sql = @"SELECT DICH_VU_ID AS DichVuId,
                                  MA_DICH_VU AS MaDichVu,
                                  TEN_DICH_VU AS TenDichVu,
                                  MO_TA AS MoTa,
                                  PHI_DICH_VU AS PhiDichVu, 
                                  GIA_BAN as GiaBan,
                                  SO_TIN_NHAN as SoTinNhan,
                                  THOI_GIAN_NHAN AS ThoiGianNhan,
                                  LOAI_DICH_VU AS LoaiDichVu,
                                  DON_VI_THOI_GIAN as DonViThoiGian
                                FROM DICH_VU
                                WHERE IS_ACTIVE = 0
                                AND LOAI_DICH_VU = :LoaiDichVu ORDER BY TEN_DICH_VU";
            var parameters = new DynamicParameters();
            parameters.Add("LoaiDichVu", (int)ENUM_LOAI_DICH_VU.TIN_NHAN);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // The fourth argument (buffered: true) makes Dapper read all rows into memory
                // before returning. That is why calling ToList after conn.Close still works; a
                // deferred reader would fail once the connection closes.
                var dt = conn.Query<TcdvDichVuBO>(sql, parameters, null, true);
                conn.Close();
                return dt.ToList();
            }
        }

        /// <summary>
        /// Loads one live messaging package by id. Instead of returning null, it throws a
        /// UserFriendlyException when the id is missing, soft-deleted or of another service type.
        /// </summary>
        public TcdvDichVuBO GetDichVuTinNhan(int dichVuId)
        {
            string sql = @"SELECT DICH_VU_ID AS DichVuId,
                                  MA_DICH_VU AS MaDichVu,
                                  TEN_DICH_VU AS TenDichVu,
                                  MO_TA AS MoTa,
                                  PHI_DICH_VU AS PhiDichVu, GIA_BAN as GiaBan, SO_TIN_NHAN as SoTinNhan,
                                  THOI_GIAN_NHAN AS ThoiGianNhan,
                                  LOAI_DICH_VU AS LoaiDichVu,
                                  DON_VI_THOI_GIAN as DonViThoiGian
                                FROM DICH_VU
                                WHERE IS_ACTIVE = 0
                                AND LOAI_DICH_VU = :LoaiDichVu AND DICH_VU_ID = :DichVuId ORDER BY TEN_DICH_VU";
            var parameters = new DynamicParameters();
            parameters.Add("LoaiDichVu", (int)ENUM_LOAI_DICH_VU.TIN_NHAN);
            parameters.Add("DichVuId", dichVuId);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                TcdvDichVuBO item = conn.QueryFirstOrDefault<TcdvDichVuBO>(sql, parameters);
                conn.Close();
                if (item == null) throw new UserFriendlyException("Gói dịch vụ không tồn tại hoặc đã bị xóa");
                return item;
            }
        }

        /// <summary>
        /// Creates a messaging package, but only after checking that the trimmed code is not
        /// already taken. The check passes no id, so MaDichVuTinNhanDaTonTai matches any DICH_VU
        /// row with that code, including soft-deleted rows and rows of other service types. A null
        /// MaDichVu causes a NullReferenceException at Trim before anything is queried.
        /// </summary>
        public void ThemMoiDichVuTinNhan(TcdvDichVuBO input)
        {
            if (!MaDichVuTinNhanDaTonTai(input.MaDichVu.Trim()))
            {
                // NGAY_TAO comes from the database clock and IS_ACTIVE is fixed at 0, so the new
                // row is live at once. LOAI_DICH_VU is always set to the messaging type, whatever
                // the input says.
                string sql = @"INSERT
                            INTO DICH_VU
                                (
                                MA_DICH_VU,
                                TEN_DICH_VU,
                                MO_TA,
                                PHI_DICH_VU,
                                NGAY_TAO,
                                NGUOI_TAO,
                                IS_ACTIVE,
                                SO_TIN_NHAN,
                                THOI_GIAN_NHAN,
                                DON_VI_THOI_GIAN,
                                LOAI_DICH_VU,
                                GIA_BAN
                                )
                                VALUES
                                (
                                :MaDichVu,
                                :TenDichVu,
                                :MoTa,
                                :PhiDichVu,
                                sysdate,
                                :NguoiTao,
                                0,
                                :SoTinNhan,
                                :ThoiGianNhan,
                                :DonViThoiGian,
                                :LoaiDichVu,
                                :GiaBan
                                )";
                var parameters = new DynamicParameters();
                parameters.Add("MaDichVu", input.MaDichVu);
                parameters.Add("TenDichVu", input.TenDichVu);
                parameters.Add("MoTa", input.MoTa);
                parameters.Add("PhiDichVu", input.PhiDichVu);
                parameters.Add("NguoiTao", input.NguoiTao);
                parameters.Add("SoTinNhan", input.SoTinNhan);
                parameters.Add("ThoiGianNhan", input.ThoiGianNhan);
                parameters.Add("DonViThoiGian", input.DonViThoiGian);
                parameters.Add("LoaiDichVu", (int)ENUM_LOAI_DICH_VU.TIN_NHAN);
                parameters.Add("GiaBan", input.GiaBan);
                using (IDbConnection conn = GetDbConnection())
                {
                    conn.Open();
                    int ketQua = conn.Execute(sql, parameters);
                    conn.Close();
                    // An INSERT ... VALUES statement normally affects one row; this guard turns a
                    // zero count into a message the user can read.
                    if (ketQua == 0) throw new UserFriendlyException("Thêm mới gói cước tin nhắn không thành công");
                }
            }
            else
            {
                // Reached when the code already exists, so no INSERT is attempted.
                throw new UserFriendlyException("Mã gói cước đã tồn tại");
            }
        }

        /// <summary>
        /// Overwrites the editable fields of a live messaging package, chosen by DichVuId, and
        /// stamps NGAY_SUA from the database clock. MA_DICH_VU and LOAI_DICH_VU are not in the SET
        /// list, so a package's code and type stay fixed after creation.
        /// </summary>
        public void CapNhatDichVuTinNhan(TcdvDichVuBO input)
        {
            string sql = @"UPDATE DICH_VU
                            SET NGAY_SUA       = sysdate,
                              NGUOI_SUA        = :NguoiSua,
                              TEN_DICH_VU      = :TenDichVu,
                              MO_TA            = :MoTa,
                              PHI_DICH_VU      = :PhiDichVu,
                              SO_TIN_NHAN      = :SoTinNhan,
                              THOI_GIAN_NHAN   = :ThoiGianNhan,
                              DON_VI_THOI_GIAN = :DonViThoiGian,
                              GIA_BAN          = :GiaBan
                            WHERE DICH_VU_ID   = :DichVuId
                            AND IS_ACTIVE      = 0
                            AND LOAI_DICH_VU   = :LoaiDichVu";
            var parameters = new DynamicParameters();
            parameters.Add("NguoiSua", input.NguoiSua);
            parameters.Add("TenDichVu", input.TenDichVu);
            parameters.Add("MoTa", input.MoTa);
            parameters.Add("PhiDichVu", input.PhiDichVu);
            parameters.Add("NguoiTao", input.NguoiTao);
            parameters.Add("SoTinNhan", input.SoTinNhan);
            parameters.Add("ThoiGianNhan", input.ThoiGianNhan);
            parameters.Add("DonViThoiGian", input.DonViThoiGian);
            parameters.Add("GiaBan", input.GiaBan);
            parameters.Add("LoaiDichVu", (int)ENUM_LOAI_DICH_VU.TIN_NHAN);
            parameters.Add("DichVuId", input.DichVuId);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // Execute returns the number of rows changed. Because of the WHERE clause, the
                // result is 0 when the id does not exist, is soft-deleted or belongs to another
                // service type.
                int ketQua = conn.Execute(sql, parameters);
                conn.Close();
                if (ketQua == 0) throw new UserFriendlyException("Cập nhật gói cước tin nhắn không thành công. Lý do: gói cước không tồn tại hoặc đã bị xóa.");
            }
        }

        /// <summary>
        /// Soft-deletes a messaging package by setting IS_ACTIVE to 1 and recording who changed it.
        /// The NOT EXISTS clause blocks the delete while any live registration in
        /// TCDV_DICH_VU_DANG_KY still points at this package. The check and the update happen in
        /// one statement, so no separate query is needed first.
        /// </summary>
        public void XoaDichVuTinNhan(TcdvDichVuBO input)
        {
            // :DichVuId appears twice, once for the package and once inside the subquery; one
            // named parameter supplies both.
            string sql = @"UPDATE DICH_VU dv
                            SET dv.NGAY_SUA     = sysdate,
                                dv.NGUOI_SUA      = :NguoiSua,
                                dv.IS_ACTIVE      = 1
                            WHERE dv.DICH_VU_ID = :DichVuId
                            AND dv.IS_ACTIVE    = 0
                            AND dv.LOAI_DICH_VU = :LoaiDichVu
                            AND NOT EXISTS
                                (SELECT *
                                FROM TCDV_DICH_VU_DANG_KY dvdk
                                WHERE dvdk.IS_ACTIVE = 0
                                AND dvdk.DICH_VU_ID  = :DichVuId
                                )";
            var parameters = new DynamicParameters();
            parameters.Add("NguoiSua", input.NguoiSua);
            parameters.Add("LoaiDichVu", (int)ENUM_LOAI_DICH_VU.TIN_NHAN);
            parameters.Add("DichVuId", input.DichVuId);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                int ketQua = conn.Execute(sql, parameters);
                conn.Close();
                // A zero row count cannot tell apart a missing package, an already deleted one and
                // one that still has registrations, so the message lists all three causes.
                if (ketQua == 0) throw new UserFriendlyException("Xóa gói cước tin nhắn không thành công. Lý do: gói cước không tồn tại hoặc đã bị xóa hoặc đã có khách hàng đăng ký.");
            }
        }
        /// <summary>
        /// Tells whether any DICH_VU row carries this code. The query has no IS_ACTIVE or
        /// LOAI_DICH_VU filter. SELECT 1 yields 1 when a row exists; with no row,
        /// QueryFirstOrDefault&lt;int?&gt; returns null and the method returns false.
        /// </summary>
        private bool MaDichVuTinNhanDaTonTai(string maDichVu, decimal? excludeDichVuId = null)
        {
            string sql = @"SELECT 1 FROM DICH_VU WHERE MA_DICH_VU = :MaDichVu";
            var parameters = new DynamicParameters();
            parameters.Add("MaDichVu", maDichVu);
            // When an id is supplied, the code adds an equality condition, DICH_VU_ID = :DichVuId.
            // The result is then true only if that particular row has this code.
            if (excludeDichVuId != null)
            {
                sql = sql + " AND DICH_VU_ID = :DichVuId";
                parameters.Add("DichVuId", excludeDichVuId);
            }
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                int? ketQua = conn.QueryFirstOrDefault<int?>(sql, parameters);
                conn.Close();
                if (ketQua == 1) return true;
                return false;
            }
        }
        #endregion
    }

}
