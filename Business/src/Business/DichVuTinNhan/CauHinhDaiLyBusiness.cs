/*
 * Reads and writes the CAU_HINH_DAI_LY configuration of the current user's dai_ly. Every statement
 * is keyed by the DAI_LY_ID held in the UserInfoBO given to the constructor, never by an id on the
 * passed object. CapNhatCauHinhDaiLy first counts existing rows through KiemTraTonTaiCauHinh, then
 * calls either the insert or the update; those two can also be called directly. Each method opens
 * and disposes its own connection and runs one statement.
 */
using Business.CommonBusiness;
using Dapper;
using System;
using System.Data;

namespace Business.Business.DichVuTinNhan
{
    public class CauHinhDaiLyBusiness : GenericBussiness<Object>
    {
        /// <summary>
        /// Supplies DAI_LY_ID for every key and UserID for the creator and editor columns. A null
        /// value only fails, with NullReferenceException, when a method reads it.
        /// </summary>
        private UserInfoBO _userInfo;

        public CauHinhDaiLyBusiness(UserInfoBO userInfo)
            : base(null)
        {
            _userInfo = userInfo;
        }

        /// <summary>
        /// Hàm lấy cấu hình đại lý tin nhắn
        /// </summary>
        /// <returns></returns>
        public CauHinhDaiLyBO GetCauHinhDaiLy()
        {
            // Aliases turn the upper-case columns into the CauHinhDaiLyBO member names that Dapper
            // fills.
            var sqlSelect = @"SELECT DAI_LY_ID        AS DaiLyId,
                              THOI_GIAN_TIEM_SANG    AS ThoiGianTiemSang,
                              THOI_GIAN_TIEM_CHIEU   AS ThoiGianTiemChieu,
                              DIEN_THOAI_LIEN_HE     AS DienThoaiLienHe, 
                              DIA_DIEM_TIEM          AS DiaDiemTiem,
                              MAU_TIN_NHAN_MOI_TIEM  AS MauTinNhanMoiTiem,
                              MAU_TIN_NHAN_NHAC_LICH AS MauTinNhanNhacLich
                            FROM CAU_HINH_DAI_LY
                            WHERE DAI_LY_ID = :daiLyId";
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("daiLyId", _userInfo.DAI_LY_ID);
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // Returns null when this dai_ly has no configuration row yet, so callers must
                // handle null.
                var result = conn.QueryFirstOrDefault<CauHinhDaiLyBO>(sqlSelect, dynamicParameters);
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Hàm cập nhật cấu hình đại lý tin nhắn
        /// </summary>
        /// <param name="cauHinh">Cấu hình đại lý</param>
        public void CapNhatCauHinhDaiLy(CauHinhDaiLyBO cauHinh)
        {
            // A count of exactly one leads to an update; zero rows, and also two or more, lead to
            // an insert.
            if (!KiemTraTonTaiCauHinh(cauHinh))
            {
                ThemMoiCauHinhDaiLy(cauHinh);
            }
            else
            {
                SuaCauHinhDaiLy(cauHinh);
            }
        }

        /// <summary>
        /// Hàm xóa cấu hình đại lý tin nhắn
        /// </summary>
        /// <param name="daiLyId"></param>
        public void XoaCauHinhDaiLy(decimal? daiLyId)
        {
        }

        /// <summary>
        /// Hàm thêm mới cấu hình đại lý tin nhắn
        /// </summary>
        /// <param name="cauHinh">Cấu hình đại lý</param>
        public void ThemMoiCauHinhDaiLy(CauHinhDaiLyBO cauHinh)
        {
            // NGAY_TAO comes from the database clock through sysdate, not from the application
            // server.
            var sqlInsert = @"INSERT
                                INTO CAU_HINH_DAI_LY
                                  (
                                    DAI_LY_ID,
                                    THOI_GIAN_TIEM_SANG,
                                    THOI_GIAN_TIEM_CHIEU,
                                    DIEN_THOAI_LIEN_HE, 
                                    DIA_DIEM_TIEM,
                                    MAU_TIN_NHAN_MOI_TIEM,
                                    MAU_TIN_NHAN_NHAC_LICH, NGAY_TAO, NGUOI_TAO
                                  )
                                  VALUES
                                  (
                                    :DaiLyId,
                                    :ThoiGianTiemSang,
                                    :ThoiGianTiemChieu,
                                    :DienThoaiLienHe, 
                                    :DiaDiemTiem,
                                    :MauTinNhanMoiTiem,
                                    :MauTinNhanNhacLich, sysdate, :UserId
                                  )";
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // DaiLyId comes from _userInfo, so any id set on cauHinh is ignored.
                conn.Execute(sqlInsert, new
                {
                    DaiLyId = _userInfo.DAI_LY_ID,
                    cauHinh.ThoiGianTiemSang,
                    cauHinh.ThoiGianTiemChieu,
                    cauHinh.DienThoaiLienHe,
                    cauHinh.DiaDiemTiem,
                    cauHinh.MauTinNhanMoiTiem,
                    cauHinh.MauTinNhanNhacLich,
                    _userInfo.UserID
                });
                conn.Close();
            }
        }

        /// <summary>
        /// Hàm sửa cấu hình đại lý tin nhắn
        /// </summary>
        /// <param name="cauHinh">Cấu hình đại lý</param>
        public void SuaCauHinhDaiLy(CauHinhDaiLyBO cauHinh)
        {
            // Overwrites all six fields on every row with this DAI_LY_ID, so a null member of
            // cauHinh writes NULL into its column. NGAY_SUA and NGUOI_SUA record when the change
            // happened and who made it.
            var sqlInsert = @"UPDATE CAU_HINH_DAI_LY
                                SET THOI_GIAN_TIEM_SANG  = :ThoiGianTiemSang,
                                  THOI_GIAN_TIEM_CHIEU   = :ThoiGianTiemChieu,
                                  DIEN_THOAI_LIEN_HE     = :DienThoaiLienHe,
                                  DIA_DIEM_TIEM          = :DiaDiemTiem,
                                  MAU_TIN_NHAN_MOI_TIEM  = :MauTinNhanMoiTiem,
                                  MAU_TIN_NHAN_NHAC_LICH = :MauTinNhanNhacLich, NGAY_SUA = sysdate, NGUOI_SUA = :UserId
                                WHERE DAI_LY_ID          = :DaiLyId";
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                conn.Execute(sqlInsert, new
                {
                    DaiLyId = _userInfo.DAI_LY_ID,
                    cauHinh.ThoiGianTiemSang,
                    cauHinh.ThoiGianTiemChieu,
                    cauHinh.DienThoaiLienHe,
                    cauHinh.DiaDiemTiem,
                    cauHinh.MauTinNhanMoiTiem,
                    cauHinh.MauTinNhanNhacLich,
                    _userInfo.UserID
                });
                conn.Close();
            }
        }

        #region[Private Method]
        private bool KiemTraTonTaiCauHinh(CauHinhDaiLyBO cauHinh)
        {
            // COUNT(1) always returns exactly one row, so QueryFirst below always has a value to
            // read.
            var sqlSelect = @"SELECT COUNT(1) FROM CAU_HINH_DAI_LY WHERE DAI_LY_ID = :daiLyId";
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                int spt = conn.QueryFirst<int>(sqlSelect, new
                {
                    daiLyId = _userInfo.DAI_LY_ID
                });
                conn.Close();
                // The comparison is with 1 rather than greater than 0, so a count of 2 reads as
                // false.
                return spt == 1;
            }
        }
        #endregion
    }
}
