/*
 * Registers a paid SMS service for a subject on behalf of the agent linked to a facility, charging
 * the agent's wallet. DangKyDichVu first checks the agent, the service package and the subject,
 * then looks up an existing subscriber row for the subject, phone and agent. Inside one
 * transaction it debits the chosen wallet, then creates or extends that subscriber row, inserts
 * the registration row, reads it back joined to the subscriber, and writes a balance-change
 * record. Debiting comes first so that a short balance rolls back before any other row is written.
 * After the commit it sends a notification SMS, and a failure there is only logged.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using Business.CommonBusiness.DichVuTCDV;
using Business.CommonBusiness.NiisBO;
using Business.Business.NiisBusiness;
using Dapper;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<object>
    {
        
        /// <summary>
        /// Đăng ký dịch vụ
        /// </summary>
        public async Task<TcdvDichVuDangKyBO> DangKyDichVu(decimal coSoId, string maDichVu, string maDoiTuong, string soDienThoai, decimal userId, int? LoaiVi=2)
        {
            // Passed to the template lookup after commit as the template id, together with message
            // type 1.
            var maMauTin = -1;
            // Each lookup below throws ArgumentException when it finds nothing, so nothing is
            // written unless agent, package and subject all exist.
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

            var doiTuongBusiness = new NiisDoiTuongBusiness();
            // The subject must exist by its code, because its DOI_TUONG_ID goes into both the
            // subscriber and the registration rows and its HO_TEN goes into the SMS.
            var doiTuongBO = await doiTuongBusiness.GetDoiTuongByMaDoiTuong(maDoiTuong);
            if (doiTuongBO == null)
            {
                throw new ArgumentException("Đối tượng không tồn tại");
            }

            // lay ra thue bao xem thue bao da dang ky hay chua
            var thueBaoSms = GetTCDVThueBaoSMS(maDoiTuong, soDienThoai, (decimal) daiLy.DaiLyId);
            if (thueBaoSms != null)
            {
                // An existing subscriber can only be renewed with the same package; asking for a
                // different package throws before any money is taken.
                if (dichVu.DichVuId != thueBaoSms.DICH_VU_ID)
                {
                    throw new ArgumentException("Dịch vụ đăng ký không cùng dịch vụ đã đăng ký.");
                }
            }
            
            TcdvDichVuDangKyBO dichVuDaDangKy;

            // Every write from the debit to the balance-change record shares this connection's
            // transaction, so each early exit rolls back before throwing.
            using (var connection = GetDbConnection())
            {
                // thực hành một sql transaction   
                // bat dau dang ky dich vu nhat ky dung sql transaction
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    // The balance before the charge is read before the UPDATE so the
                    // balance-change record can store both the before and after amounts for the
                    // same wallet.
                    var soDuTaiKhoanTruocGiaoDich = LaySoDuTaiKhoan(daiLy.DaiLyId, LoaiVi);
                    
                    // tru thoe tai khoan va neu so du khac ve 0 return throw exception
                    var sqlTruTien = "";
                    // LoaiVi picks the wallet column: 2 debits SO_DU_TAI_KHOAN_VTPAY, and any
                    // other value, including null, debits SO_DU_TAI_KHOAN. Both statements match
                    // only rows with IS_ACTIVE = 0 and TRANG_THAI = 1.
                    if (LoaiVi==2)
                    {
                         sqlTruTien = @"UPDATE TCDV_DAI_LY
                                                SET SO_DU_TAI_KHOAN_VTPAY  = SO_DU_TAI_KHOAN_VTPAY - :PhiDichVu,
                                                    NGAY_SUA           = sysdate,
                                                    NGUOI_SUA          = :UserId
                                                WHERE IS_ACTIVE      = 0 AND DAI_LY_ID = :DaiLyId
                                                AND TRANG_THAI       = 1
                                                AND SO_DU_TAI_KHOAN_VTPAY >= :PhiDichVu";
                    }
                    else
                    {
                         sqlTruTien = @"UPDATE TCDV_DAI_LY
                                                SET SO_DU_TAI_KHOAN  = SO_DU_TAI_KHOAN - :PhiDichVu,
                                                    NGAY_SUA           = sysdate,
                                                    NGUOI_SUA          = :UserId
                                                WHERE IS_ACTIVE      = 0 AND DAI_LY_ID = :DaiLyId
                                                AND TRANG_THAI       = 1
                                                AND SO_DU_TAI_KHOAN >= :PhiDichVu";
                    }
                    var truTienParams = new DynamicParameters();
                    truTienParams.Add("PhiDichVu", dichVu.PhiDichVu);
                    truTienParams.Add("UserId", userId);
                    truTienParams.Add("DaiLyId", daiLy.DaiLyId);
                    // The balance check is in the WHERE clause, so the check and the debit happen
                    // in one statement. With a balance of 100000 and a fee of 30000 one row
                    // changes and 70000 remains; with a balance of 20000 no row matches, Execute
                    // returns 0, and the method rolls back and throws.
                    if (connection.Execute(sqlTruTien, truTienParams, commandType: CommandType.Text) == 0)
                    {
                        // neu khong tru duoc tien ve 0: rollback
                        transaction.Rollback();
                        throw new ArgumentException("Tài khoản không đủ để thực hiện giao dịch này. Vui lòng nạp thêm tiền.");
                    }

                    // neu chua thi tao moi thue bao
                    var thueBaoSmsId = (decimal)0;
                    // A null thueBaoSms from the lookup above means a new subscriber row is
                    // inserted; otherwise the existing row's expiry is pushed forward.
                    if (thueBaoSms == null)
                    {
                        // The id is taken from the sequence first because the same value is needed
                        // again as P_TCDV_THUE_BAO_SMS_ID on the registration row.
                        thueBaoSmsId = GetNextSEQValue("TCDV_THUE_BAO_SMS_SEQ");
                        const string sqlInsertThueBao = @" 
                                                INSERT
                                                INTO TCDV_THUE_BAO_SMS
                                                    (
                                                    TCDV_THUE_BAO_SMS_ID,
                                                    DOI_TUONG_ID,
                                                    MA_DOI_TUONG,
                                                    DICH_VU_ID,
                                                    NGAY_BAT_DAU,
                                                    NGAY_HET_HAN,
                                                    IS_ACTIVE,
                                                    SO_DIEN_THOAI,
                                                    DAI_LY_ID,
                                                    NGUOI_TAO,
                                                    NGAY_TAO
                                                    )
                                                    VALUES
                                                    (
                                                    :P_TCDV_THUE_BAO_SMS_ID,
                                                    :P_DOI_TUONG_ID,
                                                    :P_MA_DOI_TUONG,
                                                    :P_DICH_VU_ID,
                                                    SYSDATE,
                                                    (
                                                    CASE :DonViThoiGian
                                                        WHEN :Ngay
                                                        THEN sysdate + :SoNgaySuDung
                                                        WHEN :Thang
                                                        THEN add_months(sysdate, :SoNgaySuDung)
                                                        WHEN :Nam
                                                        THEN add_months(sysdate, :SoNgaySuDung * 12)
                                                    END ),
                                                    0,
                                                    :P_SO_DIEN_THOAI,
                                                    :P_DAI_LY_ID,
                                                    :P_NGUOI_TAO,
                                                    sysdate
                                                    )
                    "; var insertThueBaoparams = new DynamicParameters();
                        insertThueBaoparams.Add("P_TCDV_THUE_BAO_SMS_ID", thueBaoSmsId);
                        insertThueBaoparams.Add("P_DOI_TUONG_ID", doiTuongBO.DOI_TUONG_ID);
                        insertThueBaoparams.Add("P_MA_DOI_TUONG", maDoiTuong);
                        insertThueBaoparams.Add("P_DICH_VU_ID", dichVu.DichVuId);
                        // Ngay, Thang and Nam bind 1, 2 and 3 for the SQL CASE. Unit 1 with
                        // ThoiGianNhan 30 gives sysdate + 30 days, unit 2 with 3 gives
                        // add_months(sysdate, 3), and unit 3 with 2 gives add_months(sysdate, 24).
                        // Any other unit leaves NGAY_HET_HAN NULL.
                        insertThueBaoparams.Add("DonViThoiGian", dichVu.DonViThoiGian);
                        insertThueBaoparams.Add("Ngay", 1);
                        insertThueBaoparams.Add("Thang", 2);
                        insertThueBaoparams.Add("Nam", 3);
                        insertThueBaoparams.Add("SoNgaySuDung", dichVu.ThoiGianNhan);
                        insertThueBaoparams.Add("P_SO_DIEN_THOAI", soDienThoai);
                        insertThueBaoparams.Add("P_DAI_LY_ID", daiLy.DaiLyId);
                        insertThueBaoparams.Add("P_NGUOI_TAO", userId);
                        // insert bang thue bao
                        var insertThueBao =
                            connection.Execute(sqlInsertThueBao, insertThueBaoparams, commandType: CommandType.Text);
                        if (insertThueBao == 0)
                        {
                            // neu khong insert dc rollback
                            transaction.Rollback();
                            throw new ArgumentException("Đăng ký thuê bao không thành công");
                        }

                    }
                    else
                    {
                        // The existing id is reused so that the new registration row links to the
                        // same subscriber.
                        thueBaoSmsId = thueBaoSms.TCDV_THUE_BAO_SMS_ID;
                        /**
                        * tinh ngay het han cua thue bao dich vu
                        * gia han dich vu 
                        */
                        var newExpirationDate = DateTime.Now;
                        // The extension starts from the later of now and the current expiry, so
                        // remaining time is kept. An expiry 10 days ahead renewed with unit 1 and
                        // 30 ends 40 days from now, while an expiry already past counts from now.
                        if (thueBaoSms.NGAY_HET_HAN > DateTime.Now)
                        {
                            newExpirationDate = thueBaoSms.NGAY_HET_HAN;
                        }

                        // These branches match the 1, 2 and 3 units used in the SQL CASE. For any
                        // other unit the base date is written unchanged.
                        if (dichVu.DonViThoiGian == 1)
                        {
                            newExpirationDate = newExpirationDate.AddDays(dichVu.ThoiGianNhan);
                        }
                        else if (dichVu.DonViThoiGian == 2)
                        {
                            newExpirationDate = newExpirationDate.AddMonths(dichVu.ThoiGianNhan);
                        }
                        else if (dichVu.DonViThoiGian == 3)
                        {
                            newExpirationDate = newExpirationDate.AddYears(dichVu.ThoiGianNhan);
                        }
                        const string updateThueBaoExpirationDateSql = @" 
                                                UPDATE TCDV_THUE_BAO_SMS
                                                     SET NGAY_HET_HAN = :P_NGAY_HET_HAN
                                                   WHERE
                                                     TCDV_THUE_BAO_SMS_ID = :P_TCDV_THUE_BAO_SMS_ID
                                                    
                        ";
                        var updateThueBaoExpirationdateParams = new DynamicParameters();
                        updateThueBaoExpirationdateParams.Add("P_NGAY_HET_HAN", newExpirationDate);
                        updateThueBaoExpirationdateParams.Add("P_TCDV_THUE_BAO_SMS_ID", thueBaoSmsId);
                        // This branch does not check the affected-row count, unlike the insert
                        // branch.
                        connection.Execute(updateThueBaoExpirationDateSql, updateThueBaoExpirationdateParams, commandType: CommandType.Text);
                    }

                    // lay DichVuDangKyId
                    var dichVuDangKyId = connection.QueryFirst<decimal>("SELECT TCDV_DICH_VU_DANG_KY_SEQ.nextval FROM DUAL");
                    // dang ky dich vu
                    var mobileDetectValidation = new NiisCore.Validation.MobilePhoneValidation();
                    // The registration row works out its own expiry from sysdate with the same
                    // CASE as the new subscriber row. On a renewal, the subscriber's NGAY_HET_HAN
                    // is therefore the extended date, while the registration's NGAY_HET_HAN is
                    // counted only from now.
                    const string sqlInsertDangKy = @"INSERT
                                                INTO TCDV_DICH_VU_DANG_KY
                                                    (
                                                    DICH_VU_DANG_KY_ID,
                                                    DOI_TUONG_ID,
                                                    DICH_VU_ID,
                                                    NGAY_BAT_DAU,
                                                    NGAY_HET_HAN,
                                                    IS_ACTIVE,
                                                    DIEN_THOAI_NHAN_TIN,
                                                    NGUOI_TAO,
                                                    NGAY_TAO,
                                                    MA_CONG_TAC_VIEN,
                                                    DAI_LY_ID,
                                                    MA_DOI_TUONG,
                                                    MOBILE_NETWORK,
                                                    TCDV_THUE_BAO_SMS_ID,
                                                    LOAI_VI
                                                    )
                                                    VALUES
                                                    (
                                                    :DichVuDangKyId,
                                                    :DoiTuongId,
                                                    :DichVuId,
                                                    sysdate,
                                                    (
                                                    CASE :DonViThoiGian
                                                        WHEN :Ngay
                                                        THEN sysdate + :SoNgaySuDung
                                                        WHEN :Thang
                                                        THEN add_months(sysdate, :SoNgaySuDung)
                                                        WHEN :Nam
                                                        THEN add_months(sysdate, :SoNgaySuDung * 12)
                                                    END ),
                                                    0,
                                                    :DienThoaiNhanTin,
                                                    :UserId,
                                                    sysdate,
                                                    :MaCongTacVien,
                                                    :DaiLyId,
                                                    :MaDoiTuong,
                                                    :MobileNetwork,
                                                    :P_TCDV_THUE_BAO_SMS_ID,
                                                    :P_LOAI_VI
                                                    )";
                    var insertDangKyParam = new DynamicParameters();
                    insertDangKyParam.Add("DichVuDangKyId", dichVuDangKyId);
                    insertDangKyParam.Add("DoiTuongId", doiTuongBO.DOI_TUONG_ID);
                    insertDangKyParam.Add("DichVuId", dichVu.DichVuId);
                    insertDangKyParam.Add("DonViThoiGian", dichVu.DonViThoiGian);
                    insertDangKyParam.Add("Ngay", 1);
                    insertDangKyParam.Add("Thang", 2);
                    insertDangKyParam.Add("Nam", 3);
                    insertDangKyParam.Add("SoNgaySuDung", dichVu.ThoiGianNhan);
                    insertDangKyParam.Add("DienThoaiNhanTin", soDienThoai);
                    insertDangKyParam.Add("UserId", userId);
                    insertDangKyParam.Add("MaCongTacVien", daiLy.MaCongTacVien);
                    insertDangKyParam.Add("DaiLyId", daiLy.DaiLyId);
                    insertDangKyParam.Add("MaDoiTuong", maDoiTuong);
                    // The network is taken from the phone number by
                    // MobilePhoneValidation.DetectNetwork and stored with the registration.
                    insertDangKyParam.Add("MobileNetwork", mobileDetectValidation.DetectNetwork(soDienThoai));
                    insertDangKyParam.Add("P_TCDV_THUE_BAO_SMS_ID", thueBaoSmsId);
                    insertDangKyParam.Add("P_LOAI_VI", LoaiVi);
                    // dang ky dich vu vao bang nay
                    var insertDangKy = connection.Execute(sqlInsertDangKy, insertDangKyParam, commandType: CommandType.Text);
                    if (insertDangKy == 0)
                    {
                        transaction.Rollback();
                        throw new ArgumentException("Đăng ký dịch vụ không thành công");
                    }

                    // The result comes from a join to the subscriber row, so NgayBatDau and
                    // NgayHetHan are the subscriber's dates, not the registration's. Both rows
                    // must have IS_ACTIVE = 0 to match.
                    const string getDichVuDangKyIdSql = @" SELECT tcdv.DOI_TUONG_ID AS DoiTuongId,
                                                      tcdv.MA_DOI_TUONG      AS MaDoiTuong,
                                                      tcdv.DICH_VU_ID        AS DichVuId,
                                                      tb.NGAY_BAT_DAU        AS NgayBatDau,
                                                      tb.NGAY_HET_HAN        AS NgayHetHan
                                                    FROM TCDV_DICH_VU_DANG_KY tcdv
                                                    JOIN TCDV_THUE_BAO_SMS tb
                                                    ON tcdv.TCDV_THUE_BAO_SMS_ID =tb.TCDV_THUE_BAO_SMS_ID
                                                    WHERE tb.IS_ACTIVE           = 0
                                                    AND tcdv.IS_ACTIVE           = 0
                                                    AND tcdv.DICH_VU_DANG_KY_ID  = :DichVuDangKyId ";
                    // This object is both the method's return value and the source of the expiry
                    // date printed in the SMS.
                    dichVuDaDangKy = connection.QueryFirst<TcdvDichVuDangKyBO>(getDichVuDangKyIdSql, new { DichVuDangKyId = dichVuDangKyId });
                    if (dichVuDaDangKy == null)
                    {
                        transaction.Rollback();
                        throw new ArgumentException("Đăng ký dịch vụ không thành công");
                    }
                    // tao lich su bien dong
                    var newId = GetNextSEQValue("TCDV_BIEN_DONG_SO_DU_SEQ");
                    // SO_TIEN is written as the negative of the service fee read from dich_vu. A
                    // fee of 30000 is stored as -30000.
                    var sqlInsertBienDong = @"INSERT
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
                                        0 - (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :P_DICHVUID),
                                        :P_SO_DU_TRUOC_GIAO_DICH,";
                    // The after-charge balance is read by subquery inside the same transaction, so
                    // it already reflects the debit above. The column follows the same LoaiVi rule
                    // as the debit.
                    if (LoaiVi==2)
                    {
                        sqlInsertBienDong += "  (select SO_DU_TAI_KHOAN_VTPAY from TCDV_DAI_LY where DAI_LY_ID = :P_DAILYID), ";
                    }
                    else
                    {
                        sqlInsertBienDong += "  (select SO_DU_TAI_KHOAN from TCDV_DAI_LY where DAI_LY_ID = :P_DAILYID), ";
                    }
                    // The literal 2 is stored in LOAI_GIAO_DICH, and LOAI_VI records which wallet
                    // was charged.
                    sqlInsertBienDong += @"  :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        2,
                                        :P_DAI_LY_ID,
                                        :P_LOAI_VI
                                      ) ";
                    // META_DATA is a single string of key:value pairs holding the registration id,
                    // service id, subject id and phone. For registration 15, service 3 and subject
                    // 42 it starts
                    // "DICH_VU_DANG_KY_ID:15,DICH_VU_ID:3,DOI_TUONG_ID:42,SO_DIEN_THOAI:" followed
                    // by the phone number.
                    var metaData = string.Format("DICH_VU_DANG_KY_ID:{0},DICH_VU_ID:{1},DOI_TUONG_ID:{2},SO_DIEN_THOAI:{3}", dichVuDangKyId.ToString(), dichVu.DichVuId.ToString(), doiTuongBO.DOI_TUONG_ID.ToString(), soDienThoai.ToString());
                    // The pairs are wrapped as "[{...}]". Values are not quoted, so the result is
                    // not strict JSON.
                    metaData = "[{" + metaData + "}]";
                    var insertBienDongParams = new DynamicParameters();
                    insertBienDongParams.Add("P_TCDV_BIEN_DONG_SO_DU_ID", newId);
                    insertBienDongParams.Add("P_DICHVUID", dichVu.DichVuId);
                    insertBienDongParams.Add("P_SO_DU_TRUOC_GIAO_DICH", soDuTaiKhoanTruocGiaoDich);
                    insertBienDongParams.Add("P_DAILYID", daiLy.DaiLyId);
                    insertBienDongParams.Add("P_META_DATA", metaData);
                    insertBienDongParams.Add("P_NGUOI_TAO", userId);
                    insertBienDongParams.Add("P_DAI_LY_ID", daiLy.DaiLyId);
                    insertBienDongParams.Add("P_LOAI_VI", LoaiVi);
                    // The result of this insert is not checked before the commit that follows.
                    connection.Execute(sqlInsertBienDong, insertBienDongParams, commandType: CommandType.Text);
                    // The commit happens before the SMS is sent, so the charge and registration
                    // stay in place even if messaging fails.
                    transaction.Commit();
                    // Any exception while fetching the template or sending is caught and logged,
                    // so the caller still gets the registered service.
                    try
                    {
                        /* send sms no noi dung mau */
                        var bulkSms = new NiisCore.BulkSms();
                        var mauTinNhanBusiness = new MauTinNhanBusiness();
                        String message;
                        // The template text has {HO_TEN} replaced by the subject's name and {NGAY}
                        // by the expiry date as dd/MM/yyyy. For an expiry of 5 March 2025 the text
                        // shows 05/03/2025.
                        var noiDung = (await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(maMauTin, 1)).Replace("{HO_TEN}", doiTuongBO.HO_TEN).Replace("{NGAY}", dichVuDaDangKy.NgayHetHan.ToString("dd/MM/yyyy")).ToString();
                        // Send reports success by returning 1; any other result is logged together
                        // with the message filled into its out parameter.
                        if (bulkSms.Send(soDienThoai, noiDung, out message) != 1)
                        {
                            log.Error("Loi gui tin nhan kich hoat cho so dien thoai " + soDienThoai + ". Chi tiet: " + message);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Gui tin nhan kich hoat", e);
                    }
                }
                // Closing happens after the transaction block has been left, and the using block
                // disposes the connection in any case.
                connection.Close();
            }
            // The returned object holds the subject, the service and the subscriber's start and
            // expiry dates read before the commit.
            return dichVuDaDangKy;
        }
    }
}
