/*
 * Cancels an SMS service registration and changes the phone number on an SMS subscription, both
 * for the agency linked to a vaccination facility. HuyDangKy resolves the agency, the service and
 * the subject, then moves the matching registration and subscription rows out of IS_ACTIVE 0. It
 * credits the service fee back to one of two agency balance columns, chosen by the registration's
 * wallet type, and logs a balance-movement row before committing. DoiSoDienThoai finds the
 * subscription by subject code and old number and rewrites its number with a single update. Both
 * methods reject bad input by throwing exceptions that carry Vietnamese messages.
 */
using Business.Exceptions;
using Business.CommonBusiness.DichVuTCDV;
using Dapper;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Cancels one registration and refunds its fee to the agency, returning dichVu.PhiDichVu
        /// as the refunded amount. Only the subject lookup is awaited; every database step after it
        /// runs synchronously.
        /// </summary>
        public async Task<decimal> HuyDangKy(decimal coSoId, string maDichVu, string maDoiTuong, string soDienThoai, decimal userId, int? LoaiVi = 2)
        {
            // The agency check runs first, so a facility without an agency fails before any other
            // lookup or write.
            var daiLy = GetDaiLyByCoSoId(coSoId);
            if (daiLy == null)
            {
                throw new ArgumentException("Cơ sở tiêm chủng chưa được kích hoạt tính năng đại lý");
            }

            var dichVu = GetDichVu(maDichVu);
            if (dichVu == null)
            {
                throw new ArgumentException("Gói cước không hợp lệ");
            }

            // A subject whose DOI_TUONG_ID is null or 0 counts as missing, and the method stops
            // before opening a connection.
            var doiTuongBusiness = new Business.NiisBusiness.NiisDoiTuongBusiness();
            var doiTuong = await doiTuongBusiness.GetDoiTuongByMaDoiTuong(maDoiTuong);
            if (!doiTuong.DOI_TUONG_ID.HasValue || doiTuong.DOI_TUONG_ID == 0)
            {
                throw new ArgumentException("Đối tượng không tồn tại");
            }

            // The registration is read before the transaction starts. Its LoaiVi picks which
            // balance column gets the refund and is also stored on the log row.
            var dichVuDangKy = GetDichVuDangKy(maDoiTuong, soDienThoai, daiLy.DaiLyId.Value);

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The balance is read before any update, so it holds the value before the refund.
                // It is later written as SO_DU_TRUOC_GIAO_DICH.
                decimal soDuTruocGiaoDich = LaySoDuTaiKhoan(daiLy.DaiLyId, dichVuDangKy.LoaiVi);
                using (var transacion = connection.BeginTransaction())
                {
                    // Only rows still at IS_ACTIVE 0 match, on subject, phone, service and agency
                    // together. A second cancellation of the same registration therefore updates
                    // nothing and falls into the error below.
                    var sqlQuery = @"UPDATE TCDV_DICH_VU_DANG_KY
                                                    SET IS_ACTIVE           = 1,
                                                        NGAY_SUA              = sysdate,
                                                        NGUOI_SUA             = :NguoiSua
                                                    WHERE IS_ACTIVE         = 0
                                                    AND MA_DOI_TUONG        = :MaDoiTuong
                                                    AND DIEN_THOAI_NHAN_TIN = :SoDienThoai
                                                    AND DICH_VU_ID          = :DichVuId
                                                    AND DAI_LY_ID           = :DaiLyId";

                    var param = new DynamicParameters();
                    param.Add("NguoiSua", userId);
                    param.Add("MaDoiTuong", maDoiTuong);
                    param.Add("SoDienThoai", soDienThoai);
                    param.Add("DichVuId", dichVu.DichVuId);
                    param.Add("DaiLyId", daiLy.DaiLyId);

                    int result = connection.Execute(sqlQuery, param);

                    // Same change on the subscription table. Here the phone column is
                    // SO_DIEN_THOAI rather than DIEN_THOAI_NHAN_TIN, but the same five values are
                    // bound.
                    sqlQuery = @"UPDATE TCDV_THUE_BAO_SMS
                                                    SET IS_ACTIVE           = 1,
                                                        NGAY_SUA              = sysdate,
                                                        NGUOI_SUA             = :NguoiSua
                                                    WHERE IS_ACTIVE         = 0
                                                    AND MA_DOI_TUONG        = :MaDoiTuong
                                                    AND SO_DIEN_THOAI       = :SoDienThoai
                                                    AND DICH_VU_ID          = :DichVuId
                                                    AND DAI_LY_ID           = :DaiLyId";

                    var param1 = new DynamicParameters();
                    param1.Add("NguoiSua", userId);
                    param1.Add("MaDoiTuong", maDoiTuong);
                    param1.Add("SoDienThoai", soDienThoai);
                    param1.Add("DichVuId", dichVu.DichVuId);
                    param1.Add("DaiLyId", daiLy.DaiLyId);

                    int result1 = connection.Execute(sqlQuery, param1);
                    // Both tables must change at least one row. For example, if the registration
                    // row updates (result 1) but the subscription was already at 1 (result1 0),
                    // the transaction is rolled back and the caller gets "not registered".
                    if (result == 0 || result1 == 0)
                    {
                        transacion.Rollback();
                        throw new ArgumentException("Đối tượng chưa đăng ký dịch vụ");
                    }

                    #region hoàn tiền tài khoản
                    // Wallet type 2 credits SO_DU_TAI_KHOAN_VTPAY. Null and every other value go
                    // to the else branch, which credits SO_DU_TAI_KHOAN.
                    if (dichVuDangKy.LoaiVi.HasValue && dichVuDangKy.LoaiVi.Value == 2)
                    {
                        // Adds the fee to the VTPAY balance, but only while the agency row is at
                        // IS_ACTIVE 0; otherwise truTien is 0.
                        var sqlQuery2 = @"UPDATE TCDV_DAI_LY
                                            SET SO_DU_TAI_KHOAN_VTPAY = SO_DU_TAI_KHOAN_VTPAY + :SoTien,
                                                NGAY_SUA          = sysdate,
                                                NGUOI_SUA         = :NguoiSua
                                            WHERE IS_ACTIVE     = 0
                                            AND DAI_LY_ID       = :DaiLyId";

                        var param2 = new DynamicParameters();
                        param2.Add("SoTien", dichVu.PhiDichVu);
                        param2.Add("NguoiSua", userId);
                        param2.Add("DaiLyId", daiLy.DaiLyId);

                        int truTien = connection.Execute(sqlQuery2, param2);

                        // The log row's id comes from the sequence before the insert. In the
                        // insert, SO_TIEN is read again from dich_vu by id rather than taken from
                        // PhiDichVu, and SO_DU_SAU_GIAO_DICH is read from the agency row after the
                        // credit. With a balance of 100000 and a fee of 20000, the row logs 100000
                        // before and 120000 after. LOAI_GIAO_DICH is fixed at 3.
                        decimal nextSEQValue = GetNextSEQValue("TCDV_BIEN_DONG_SO_DU_SEQ");

                        //insert bien dong so du
                        var sqlQueryBd = @"INSERT
                                    INTO TCDV_BIEN_DONG_SO_DU
                                      (
                                        TCDV_BIEN_DONG_SO_DU_ID,
                                        THOI_GIAN_GIAO_DICH,
                                        SO_TIEN,
                                        SO_DU_TRUOC_GIAO_DICH,
                                        SO_DU_SAU_GIAO_DICH,
                                        META_DATA,
                                        NGAY_TAO,
                                        NGUOI_TAO,
                                        LOAI_GIAO_DICH,
                                        DAI_LY_ID,
                                        LOAI_VI
                                      )
                                      VALUES
                                      (
                                        :P_TCDV_BIEN_DONG_SO_DU_ID,
                                        Sysdate,
                                        0 + (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :P_DICHVUID),
                                        :P_SO_DU_TRUOC_GIAO_DICH,
                                        (select SO_DU_TAI_KHOAN_VTPAY from TCDV_DAI_LY where DAI_LY_ID = :P_DAILYID),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        3,
                                        :P_DAI_LY_ID,
                                        :P_LOAI_VI
                                      ) ";

                        // Looks up the registration id from the same keys, so that the log's
                        // metadata can point at the cancelled registration.
                        var tcdvDichVuDangKyId = LayDichVuDangKyId(userId, maDoiTuong, soDienThoai, dichVu.DichVuId, daiLy.DaiLyId);

                        // With registration 15, service 3 and subject 42, this gives
                        // "DICH_VU_DANG_KY_ID:15,DICH_VU_ID:3,DOI_TUONG_ID:42,SO_DIEN_THOAI:"
                        // followed by the phone number.
                        string metaData = String.Format(@"DICH_VU_DANG_KY_ID:{0},DICH_VU_ID:{1},DOI_TUONG_ID:{2},SO_DIEN_THOAI:{3}", tcdvDichVuDangKyId,
                        dichVu.DichVuId,
                        doiTuong.DOI_TUONG_ID,
                        soDienThoai);

                        // Wraps the pairs in "[{" and "}]" before they are stored in META_DATA.
                        metaData = "[{" + metaData + "}]";

                        var param3 = new DynamicParameters();

                        param3.Add("P_TCDV_BIEN_DONG_SO_DU_ID", nextSEQValue);
                        param3.Add("P_DICHVUID", dichVu.DichVuId);
                        param3.Add("P_SO_DU_TRUOC_GIAO_DICH", soDuTruocGiaoDich);
                        param3.Add("P_DAILYID", daiLy.DaiLyId);
                        param3.Add("P_META_DATA", metaData);
                        param3.Add("P_NGUOI_TAO", userId);
                        param3.Add("P_DAI_LY_ID", daiLy.DaiLyId);
                        param3.Add("P_LOAI_VI", dichVuDangKy.LoaiVi);

                        // truTien is checked only after the log insert has run. A zero means the
                        // agency row was not matched, so the transaction is rolled back with a
                        // refund-failed message.
                        connection.Execute(sqlQueryBd, param3);
                        if (truTien == 0)
                        {
                            transacion.Rollback();
                            throw new ArgumentException("Hoàn tiền dịch vụ không thành công");
                        }
                    }
                    else
                    {
                        // Mirrors the VTPAY branch but credits SO_DU_TAI_KHOAN. Its log insert
                        // reads the after-balance from that same column, so the before and after
                        // values refer to one balance.
                        var sqlQuery2 = @"UPDATE TCDV_DAI_LY
                                            SET SO_DU_TAI_KHOAN = SO_DU_TAI_KHOAN + :SoTien,
                                                NGAY_SUA          = sysdate,
                                                NGUOI_SUA         = :NguoiSua
                                            WHERE IS_ACTIVE     = 0
                                            AND DAI_LY_ID       = :DaiLyId";

                        var param2 = new DynamicParameters();
                        param2.Add("SoTien", dichVu.PhiDichVu);
                        param2.Add("NguoiSua", userId);
                        param2.Add("DaiLyId", daiLy.DaiLyId);

                        int truTien = connection.Execute(sqlQuery2, param2);

                        decimal nextSEQValue = GetNextSEQValue("TCDV_BIEN_DONG_SO_DU_SEQ");

                        //insert bien dong so du
                        var sqlQueryBd = @"INSERT
                                    INTO TCDV_BIEN_DONG_SO_DU
                                      (
                                        TCDV_BIEN_DONG_SO_DU_ID,
                                        THOI_GIAN_GIAO_DICH,
                                        SO_TIEN,
                                        SO_DU_TRUOC_GIAO_DICH,
                                        SO_DU_SAU_GIAO_DICH,
                                        META_DATA,
                                        NGAY_TAO,
                                        NGUOI_TAO,
                                        LOAI_GIAO_DICH,
                                        DAI_LY_ID,
                                        LOAI_VI
                                      )
                                      VALUES
                                      (
                                        :P_TCDV_BIEN_DONG_SO_DU_ID,
                                        Sysdate,
                                        0 + (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :P_DICHVUID),
                                        :P_SO_DU_TRUOC_GIAO_DICH,
                                        (select SO_DU_TAI_KHOAN from TCDV_DAI_LY where DAI_LY_ID = :P_DAILYID),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        3,
                                        :P_DAI_LY_ID,
                                        :P_LOAI_VI
                                      ) ";

                        // Same registration-id lookup as in the VTPAY branch, feeding the same
                        // metadata format.
                        var tcdvDichVuDangKyId = LayDichVuDangKyId(userId, maDoiTuong, soDienThoai, dichVu.DichVuId, daiLy.DaiLyId);

                        string metaData = String.Format(@"DICH_VU_DANG_KY_ID:{0},DICH_VU_ID:{1},DOI_TUONG_ID:{2},SO_DIEN_THOAI:{3}", tcdvDichVuDangKyId,
                        dichVu.DichVuId,
                        doiTuong.DOI_TUONG_ID,
                        soDienThoai);

                        metaData = "[{" + metaData + "}]";

                        var param3 = new DynamicParameters();

                        param3.Add("P_TCDV_BIEN_DONG_SO_DU_ID", nextSEQValue);
                        param3.Add("P_DICHVUID", dichVu.DichVuId);
                        param3.Add("P_SO_DU_TRUOC_GIAO_DICH", soDuTruocGiaoDich);
                        param3.Add("P_DAILYID", daiLy.DaiLyId);
                        param3.Add("P_META_DATA", metaData);
                        param3.Add("P_NGUOI_TAO", userId);
                        param3.Add("P_DAI_LY_ID", daiLy.DaiLyId);
                        param3.Add("P_LOAI_VI", dichVuDangKy.LoaiVi);

                        connection.Execute(sqlQueryBd, param3);
                        // As in the other branch, the log row is written first, and a zero-row
                        // credit then rolls back and throws.
                        if (truTien == 0)
                        {
                            transacion.Rollback();
                            throw new ArgumentException("Hoàn tiền dịch vụ không thành công");
                        }
                    }


                    #endregion
                    // Commit is reached only after both deactivations and the credit each changed
                    // at least one row.
                    transacion.Commit();
                }
                connection.Close();
                // Returns the fee from the service object read at the start, not the SO_TIEN value
                // the insert re-read from dich_vu.
                return dichVu.PhiDichVu;
            }

        }


        /// <summary>
        /// Replaces the phone number on one SMS subscription. The return value is the updated row
        /// count, so a success always yields 1 as a decimal.
        /// </summary>
        public async Task<decimal> DoiSoDienThoai(decimal coSoId, string maDichVu, string maDoiTuong, string soDienThoaiCu, string soDienThoaiMoi, decimal userId)
        {


            var daiLy = GetDaiLyByCoSoId(coSoId);
            if (daiLy == null)
            {
                throw new ArgumentException("Cơ sở tiêm chủng chưa được kích hoạt tính năng đại lý");
            }

            TcdvThueBaoSmsBO tcdvThueBaoSmsBO = null;

            // A null or empty subject code skips every lookup and write and throws in the else
            // branch.
            if (!String.IsNullOrEmpty(maDoiTuong))
            {

                // Finds the subscription by subject code, old number and agency. Null means no
                // match, which the message reports as not registered or past its usage period.
                tcdvThueBaoSmsBO = GetTCDVThueBaoSMS(maDoiTuong, soDienThoaiCu, daiLy.DaiLyId.Value);

                if (tcdvThueBaoSmsBO == null)
                {
                    throw new ArgumentException("Thuê bao chưa đăng ký dịch vụ hoặc đã quá thời gian sử dụng");
                }

                // The update is keyed only on the subscription's id, so exactly that row changes.
                // The registration table's DIEN_THOAI_NHAN_TIN is not touched here.
                var sqlQuery = @"UPDATE TCDV_THUE_BAO_SMS
                                                        SET SO_DIEN_THOAI  = :SoDienThoaiMoi, nguoi_sua = :UserId, ngay_sua = sysdate
                                                        WHERE TCDV_THUE_BAO_SMS_ID = :TCDV_THUE_BAO_SMS_ID";

                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();

                    var param = new DynamicParameters();
                    param.Add("SoDienThoaiMoi", soDienThoaiMoi);
                    param.Add("TCDV_THUE_BAO_SMS_ID", tcdvThueBaoSmsBO.TCDV_THUE_BAO_SMS_ID);
                    param.Add("UserId", userId);


                    // Unlike HuyDangKy, this write is awaited, and it runs without a transaction
                    // because it is a single statement.
                    int result = await connection.ExecuteAsync(sqlQuery, param);
                    connection.Close();

                    // Anything other than exactly one updated row is reported through
                    // UserFriendlyException rather than ArgumentException.
                    if (result != 1)
                    {
                        throw new UserFriendlyException("Đổi số điện thoại không thành công");
                    }

                    return result;
                }

            }
            else
            {
                throw new ArgumentException("Mã đối tượng không được để trống");
            }

        }
    }
}
