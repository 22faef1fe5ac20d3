/*
 * Registers a subject for a vaccination reminder message service and sets up its reminders, or
 * routes a cancellation by wallet type. DangKyDichVu runs four steps inside one Oracle
 * transaction: it rejects a duplicate registration, takes the service fee from the agent's wallet,
 * inserts the registration and a balance-change row, then builds reminder records and writes them
 * to the message store. It commits only after those steps pass. After the commit it calls
 * TaoBanGhiTinNhanMoiTiemDangKyBoSung to create first-injection invitation messages, and a failure
 * there is only logged. GetNoiDungNhacLich fills a reminder template with the child's name, the
 * vaccine list and the facility's name and phone.
 */
using Business.Business.DichVuTinNhan;
using Business.CommonBusiness;
using Business.CommonBusiness.DichVuTinNhan;
using Business.CommonBusiness.MongoDB;
using Business.CommonHelper;
using Business.Exceptions;
using Model.TCMR;
using NiisCore.Validation;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Model;
using DAL.Mongo.TinNhan;

namespace Business.Business
{
    public partial class DichVuDangKyBusiness : GenericBussiness<DICH_VU_DANG_KY>
    {
        /// <summary>
        /// Returns the normalized phone number, the activation message text and the new
        /// registration id. Each failure in steps one to three rolls back and throws, so no fee is
        /// taken without a registration row. A failure while building reminders also aborts the
        /// whole registration.
        /// </summary>
        public async Task<Tuple<string, string, decimal>> DangKyDichVu(decimal DoiTuongId, int dichVuId,
            string sdtNhanTin, string tenNguoiDangKy, int LoaiVi, int daiLyId, UserInfoBO userInfo)
        {

            // The check, the balance deduction, the inserts and the reads of the new registration
            // all run on this one transaction. The later SELECT can see the uncommitted
            // registration row because it runs inside the same transaction.
            using (var transaction = context.Database.BeginTransaction())
            {
                #region 1. kiem tra so dien thoai da duoc dang ky
                // A number in international form is turned into local form before the duplicate
                // check and the insert. For example, 84912345678 becomes 0912345678, so both
                // spellings match the same stored value.
                if (sdtNhanTin.StartsWith("84"))
                {
                    sdtNhanTin = string.Format("0{0}", sdtNhanTin.Substring(2));
                }
                ICoreValidation validation = new MobilePhoneValidation();
                // The detected network code is stored with the registration in the mobile_network
                // column.
                int mobileNetwork = validation.DetectNetwork(sdtNhanTin);

                // Counts registrations for this subject and phone that have is_active = 0 and have
                // not yet expired. An expired registration, or one on a different phone, does not
                // block a new one.
                var checkDichVuDangKyQuery = @"SELECT COUNT (dich_vu_dang_ky_id)
                                                     FROM dich_vu_dang_ky
                                                    WHERE     doi_tuong_id = :doiTuongId
                                                        AND is_active = 0
                                                        AND ngay_het_han >= SYSDATE
                                                        AND dien_thoai_nhan_tin = :soDienThoai";

                var lstParams = new List<OracleParameter>();
                lstParams.Add(new OracleParameter("doiTuongId", DoiTuongId));
                lstParams.Add(new OracleParameter("soDienThoai", sdtNhanTin));
                object resultCheckDichVuDangKy = await context.Database.SqlQuery<int>(checkDichVuDangKyQuery, lstParams.ToArray()).FirstOrDefaultAsync();
                // Any count above zero cancels the whole call before money is touched, and the
                // message tells the user to supply another phone number.
                if (Convert.ToInt32(resultCheckDichVuDangKy) > 0)
                {
                    transaction.Rollback();
                    log.Error("Lỗi dịch vụ đăng ký . Chi tiết: checkDichVuDangKyQuery");
                    throw new Exception(string.Format("Đối tượng đã được đăng ký dịch vụ tin nhắn tiêm chủng với số điện thoại {0}. Để tiếp tục đăng ký vui lòng cung cấp số điện thoại khác.", sdtNhanTin));
                }
                #endregion

                #region 2. tru he thong voi so tien da thanh toan
                /* tru he thong voi so tien da thanh toan*/
                if (LoaiVi == WalletTypeConstant.The_Cao)
                {
                    // Scratch-card wallet. The balance guard sits in the WHERE clause, so the row
                    // is updated only when the balance covers the fee. An insufficient balance, an
                    // unknown agent id or a missing active service all give 0 affected rows. The
                    // fee subquery appears twice, so the service id is bound twice under two
                    // names.
                    string UpdateSoDuThanhToan = @"UPDATE dai_ly
                                               SET so_du_tai_khoan =
                                                      (  so_du_tai_khoan
                                                       - (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :dichVuId1)),
                                                   NGAY_SUA = SYSDATE,
                                                   NGUOI_SUA = :nguoiSua
                                             WHERE     dai_ly_id = :daiLyId
                                                   AND so_du_tai_khoan >=
                                                          ( (SELECT phi_dich_vu
                                                               FROM dich_vu
                                                              WHERE is_active = 0 AND dich_vu_id = :dichVuId2))";
                    // The same parameter list is reused for every statement in this method, so it
                    // is cleared first and filled in the order the placeholders appear.
                    lstParams.Clear();
                    lstParams.Add(new OracleParameter("dichVuId1", dichVuId));
                    lstParams.Add(new OracleParameter("nguoiSua", userInfo.UserID));
                    lstParams.Add(new OracleParameter("daiLyId", daiLyId));
                    lstParams.Add(new OracleParameter("dichVuId2", dichVuId));

                    var resultUpdateSoDuThanhToan = await context.Database.ExecuteSqlCommandAsync(UpdateSoDuThanhToan, lstParams.ToArray());
                    // Exactly one agent row must change. With 0 rows the fee was not taken, and
                    // the transaction is rolled back before throwing.
                    if (resultUpdateSoDuThanhToan != 1)
                    {
                        transaction.Rollback();
                        log.Error("Lỗi dịch vụ đăng ký . Chi tiết: Không thể trừ tiền vào tài khoản đại lý");
                        throw new Exception("Không thể trừ tiền vào tài khoản đại lý. Vui lòng đảm bảo số dư tài khoản thẻ cào đủ để thực hiện giao dịch này.");
                    }
                }
                else if (LoaiVi == WalletTypeConstant.Viettel_Pay)
                {
                    // Viettel Pay wallet. This is the same guarded deduction, applied to the
                    // separate SO_DU_TAI_KHOAN_VTPAY balance column.
                    string QueryNganHangTaiKhoan = @"UPDATE dai_ly
                                                SET SO_DU_TAI_KHOAN_VTPAY = ( SO_DU_TAI_KHOAN_VTPAY -
                                                    (SELECT phi_dich_vu
                                                    FROM dich_vu
                                                    WHERE is_active = 0
                                                    AND dich_vu_id  = :dichVuId1
                                                    )),
                                                    NGAY_SUA                 = SYSDATE,
                                                    NGUOI_SUA                = :nguoiSua
                                                WHERE dai_ly_id            = :daiLyId
                                                AND SO_DU_TAI_KHOAN_VTPAY >= (
                                                    (SELECT phi_dich_vu
                                                    FROM dich_vu
                                                    WHERE is_active = 0
                                                    AND dich_vu_id  = :dichVuId2
                                                    ))";

                    lstParams.Clear();
                    lstParams.Add(new OracleParameter("dichVuId1", dichVuId));
                    lstParams.Add(new OracleParameter("nguoiSua", userInfo.UserID));
                    lstParams.Add(new OracleParameter("daiLyId", daiLyId));
                    lstParams.Add(new OracleParameter("dichVuId2", dichVuId));

                    var resultUpdateSoDuThanhToan = await context.Database.ExecuteSqlCommandAsync(QueryNganHangTaiKhoan, lstParams.ToArray());
                    // With 0 rows the balance was too low or the agent or service was not found,
                    // so the deduction is undone and the call stops.
                    if (resultUpdateSoDuThanhToan != 1)
                    {
                        transaction.Rollback();
                        log.Error("Lỗi dịch vụ đăng ký . Chi tiết: Không thể trừ tiền VTPAY vào tài khoản đại lý");
                        throw new Exception("Không thể trừ tiền vào tài khoản đại lý. Vui lòng đảm bảo số dư tài khoản Viettel Pay đủ để thực hiện giao dịch này.");
                    }
                }
                else
                    throw new UserFriendlyException(string.Format("Loai vi = {0} khong hop le", LoaiVi));
                #endregion

                #region 3. thuc hien dang ky dich vu

                // This stays empty when the service has no active detail rows, because step four
                // is skipped in that case. The caller then receives an empty activation text.
                string noiDungKichHoat = string.Empty;

                //tao 1 dich vu dang ky
                var dichVuDaChon = await GetBusiness<DichVuBusiness>().GetDichVuByDichVuId(dichVuId);
                // The id is taken from the sequence before the insert so it can be reused in the
                // balance-change metadata, the reminder query and the returned tuple.
                decimal dichVuDangKyId = GetNextSEQValue("DICH_VU_DANG_KY_SEQ");

                // The expiry date is SYSDATE plus the service's THOI_GIAN_NHAN. Oracle date
                // arithmetic counts that value in days, so a value of 365 expires one year after
                // registration. The new row starts with is_active = 0, which is the same state the
                // duplicate check counts.
                var themDuLieuDangKyQuery = @"INSERT INTO dich_vu_dang_ky (dich_vu_dang_ky_id,
                                                                         doi_tuong_id,
                                                                         dich_vu_id,
                                                                         ngay_bat_dau,
                                                                         ngay_het_han,
                                                                         is_active,
                                                                         so_tin_nhan,
                                                                         dien_thoai_nhan_tin,
                                                                         ten_nguoi_dang_ky,
                                                                         ma_cong_tac_vien,
                                                                         so_tin_nhan_con_lai,
                                                                         nguoi_tao,
                                                                         ngay_tao, 
                                                                         mobile_network,
                                                                         dai_ly_id, loai_vi)
                                                 VALUES ( :dichVuDangKyId,
                                                         :doiTuongId,
                                                         :dichVuId,
                                                         SYSDATE,
                                                         SYSDATE + :thoiGianNhan,
                                                         0,
                                                         :soTinNhan,
                                                         :dienThoaiNhanTin,
                                                         :tenNguoiDangKy,
                                                         :maCongTacVien,
                                                         :soTinNhanConLai,
                                                         :nguoiTao,
                                                         SYSDATE, 
                                                         :mobileNetwork, 
                                                         :daiLyId,
                                                         :loaiVi) ";

                lstParams.Clear();
                lstParams.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
                lstParams.Add(new OracleParameter("doiTuongId", DoiTuongId));
                lstParams.Add(new OracleParameter("dichVuId", dichVuId));
                lstParams.Add(new OracleParameter("thoiGianNhan", dichVuDaChon.THOI_GIAN_NHAN));
                lstParams.Add(new OracleParameter("soTinNhan", dichVuDaChon.SO_TIN_NHAN));
                lstParams.Add(new OracleParameter("dienThoaiNhanTin", sdtNhanTin.Trim()));
                lstParams.Add(new OracleParameter("tenNguoiDangKy", tenNguoiDangKy.Trim()));
                lstParams.Add(new OracleParameter("maCongTacVien", userInfo.MA_CTV_DAI_LY));
                // The remaining-message counter starts equal to the total message count of the
                // chosen service.
                lstParams.Add(new OracleParameter("soTinNhanConLai", dichVuDaChon.SO_TIN_NHAN));
                lstParams.Add(new OracleParameter("nguoiTao", userInfo.UserID));
                lstParams.Add(new OracleParameter("mobileNetwork", mobileNetwork));
                lstParams.Add(new OracleParameter("daiLyId", daiLyId));
                lstParams.Add(new OracleParameter("loai_vi", LoaiVi));
                int resultDeleteTabel = await context.Database.ExecuteSqlCommandAsync(themDuLieuDangKyQuery, lstParams.ToArray());
                // The insert must affect exactly one row. Otherwise the fee deduction is rolled
                // back with it.
                if (resultDeleteTabel != 1)
                {
                    transaction.Rollback();
                    log.Error("Lỗi dịch vụ đăng ký . Chi tiết: themDuLieuDangKyQuery");
                    throw new Exception("Không thể đăng ký dịch vụ cho đối tượng được chọn");
                }

                /*tao bien dong so du*/
                try
                {
                    // The balance is read after the deduction in step two, and is recorded as the
                    // balance before the transaction. The agent id here comes from
                    // userInfo.DAI_LY_ID, not from the daiLyId parameter.
                    var soDu = await LaySoDuTaiKhoan((int)userInfo.DAI_LY_ID, LoaiVi);
                    // The balance-change row records the fee as a negative amount, transaction
                    // type 2 and the current wallet balance. The CASE picks column 1 for the
                    // scratch-card wallet and column 2 for Viettel Pay, and 0 for any other value.
                    var qyBienDongSoDuId = GetNextSEQValue("TCMR_BIEN_DONG_SO_DU_SEQ");
                    //insert vao bien dong so du tbl_tcmr_bien_dong_so_du
                    var qry = @"INSERT
                                    INTO TCMR_BIEN_DONG_SO_DU
                                      (
                                        TCMR_BIEN_DONG_SO_DU_ID,
                                        THOI_GIAN_GIAO_DICH,
                                        SO_TIEN,
                                        SO_DU_TRUOC_GIAO_DICH,
                                        SO_DU_SAU_GIAO_DICH,
                                        META_DATA,
                                        NGAY_TAO,
                                        NGUOI_TAO,
                                        LOAI_GIAO_DICH,
                                        DAI_LY_ID, LOAI_VI
                                      )
                                      VALUES
                                      (
                                        :P_TCMR_BIEN_DONG_SO_DU_ID,
                                        Sysdate,
                                        0 - (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :P_DICHVUID),
                                        :P_SO_DU_TRUOC_GIAO_DICH, (SELECT (
                                                                            CASE
                                                                            WHEN :LOAI_VI1 = 1
                                                                            THEN SO_DU_TAI_KHOAN
                                                                            WHEN :LOAI_VI2 = 2
                                                                            THEN SO_DU_TAI_KHOAN_VTPAY
                                                                            ELSE 0
                                                                            END) AS SO_DU_TAI_KHOAN
                                                                        FROM DAI_LY
                                                                        WHERE DAI_LY_ID = :P_DAILYID),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        2,
                                        :P_DAI_LY_ID, :LOAI_VI3
                                      ) ";
                    // The metadata is a bracketed key:value list. For registration 123, service 5,
                    // subject 77 and phone 0912345678 it reads
                    // [{DICH_VU_DANG_KY_ID:123,DICH_VU_ID:5,DOI_TUONG_ID:77,SO_DIEN_THOAI:0912345678}].
                    var metada = $"DICH_VU_DANG_KY_ID:{dichVuDangKyId.ToString()},DICH_VU_ID:{dichVuDaChon.DICH_VU_ID.ToString()},DOI_TUONG_ID:{DoiTuongId.ToString()},SO_DIEN_THOAI:{sdtNhanTin.ToString()}";
                    metada = "[{" + metada + "}]";

                    lstParams.Clear();
                    lstParams.Add(new OracleParameter("P_TCMR_BIEN_DONG_SO_DU_ID", qyBienDongSoDuId));
                    lstParams.Add(new OracleParameter("P_DICHVUID", dichVuId));
                    lstParams.Add(new OracleParameter("P_SO_DU_TRUOC_GIAO_DICH", soDu));
                    lstParams.Add(new OracleParameter("LOAI_VI1", LoaiVi));
                    lstParams.Add(new OracleParameter("LOAI_VI2", LoaiVi));
                    lstParams.Add(new OracleParameter("P_DAILYID", daiLyId));
                    lstParams.Add(new OracleParameter("P_META_DATA", metada));
                    lstParams.Add(new OracleParameter("P_NGUOI_TAO", userInfo.UserID));
                    lstParams.Add(new OracleParameter("P_DAI_LY_ID", daiLyId));
                    lstParams.Add(new OracleParameter("LOAI_VI3", LoaiVi));

                    await context.Database.ExecuteSqlCommandAsync(qry, lstParams.ToArray());
                }
                catch (Exception ex)
                {
                    // A failure while writing the balance history is only logged. The registration
                    // and the deduction still go on to commit.
                    log.Error(string.Format("Lỗi tạo biến động số dư cho dịch vụ đăng ký {0}. Chi tiết: {1}", dichVuDangKyId, ex.Message));
                }
                #endregion

                #region 4. luu thong tin goi tin tu dong vao collection

                #region 4.1. select thong tin goi tin tu excel thong tin chi tiet goi tin
                // Returns one row per active detail line (vaccine dose) of the service for the new
                // registration. THOI_GIAN_NHAC is the birth date moved by TUOI_TIEM in the unit
                // given by DON_VI_TUOI_TIEM: 0 is days, 1 is months, 2 is years, and any other
                // value is treated as days. For example, a birth date of 2020-01-15 with TUOI_TIEM
                // 2 and unit 1 gives 2020-03-15.
                var thongTinNhacLichQuery = @"SELECT dvdk.DOI_TUONG_ID,
                                               dvdk.DIEN_THOAI_NHAN_TIN SO_DIEN_THOAI, dvdk.DAI_LY_ID,
                                               d.HO_TEN,
                                               d.NGAY_SINH,
                                               dvct.DICH_VU_ID,
                                               dv.TEN_DICH_VU,
                                               dvct.DICH_VU_CHI_TIET_ID,
                                               dvct.VACXIN_ID,
                                               dvct.TEN_VACXIN,
                                               dvct.KHANG_NGUYEN,
                                               dvct.THU_TU_MUI_TIEM,
                                               dvct.TUOI_TIEM,
                                               dvct.DON_VI_TUOI_TIEM,
                                               (CASE dvct.DON_VI_TUOI_TIEM
                                                   WHEN 0 THEN TRUNC (d.NGAY_SINH) + dvct.TUOI_TIEM
                                                   WHEN 1 THEN TRUNC (ADD_MONTHS (d.NGAY_SINH, dvct.TUOI_TIEM))
                                                   WHEN 2 THEN TRUNC (ADD_MONTHS (d.NGAY_SINH, dvct.TUOI_TIEM * 12))
                                                   ELSE TRUNC (d.NGAY_SINH) + dvct.TUOI_TIEM
                                                END)
                                                  AS THOI_GIAN_NHAC
                                          FROM DICH_VU dv
                                               JOIN DICH_VU_CHI_TIET dvct ON dv.DICH_VU_ID = dvct.DICH_VU_ID
                                               JOIN DICH_VU_DANG_KY dvdk ON dvct.DICH_VU_ID = dvdk.DICH_VU_ID
                                               JOIN DOI_TUONG_2 d ON d.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                                         WHERE     d.IS_ACTIVE = 0
                                               AND dvct.IS_ACTIVE = 0
                                               AND dvct.DICH_VU_ID = :dichVuId1
                                               AND dvdk.DICH_VU_ID = :dichVuId2
                                               AND d.DOI_TUONG_2_ID = :doiTuongId
                                               AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId";

                lstParams.Clear();
                lstParams.Add(new OracleParameter("dichVuId1", dichVuId));
                lstParams.Add(new OracleParameter("dichVuId2", dichVuId));
                lstParams.Add(new OracleParameter("doiTuongId", DoiTuongId));
                lstParams.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));

                // The query runs inside the open transaction, so it sees the registration row
                // inserted above.
                List<ThongTinNhacLich> thongTinNhacLichObj = await context.Database.SqlQuery<ThongTinNhacLich>(thongTinNhacLichQuery, lstParams.ToArray()).ToListAsync();
                #endregion

                #region 4.2. luu thong tin vao collection tin nhan in mongo
                // With no detail rows, no reminders are created and no activation text is built.
                // The registration still commits.
                if (thongTinNhacLichObj != null && thongTinNhacLichObj.Count > 0)
                {
                    try
                    {
                        LichNhanTinOrcBusiness lntBusiness = new LichNhanTinOrcBusiness();
                        var dsLichNhanTin = new List<LichNhanTinBO>();
                        // Doses due at the same age point are grouped together. Each group
                        // produces one reminder message listing all its vaccines.
                        var tenKhangNguyen = thongTinNhacLichObj.GroupBy(x => new { x.TUOI_TIEM, x.DON_VI_TUOI_TIEM });

                        foreach (var lichNhacNhac in tenKhangNguyen)
                        {
                            var lichNhanTin = new LichNhanTinBO();
                            StringBuilder khangNguyen = new StringBuilder();
                            foreach (var item in lichNhacNhac)
                            {
                                // The header fields are copied once per group from its first row,
                                // using the still-empty HO_TEN as the marker. All rows in a group
                                // share the same reminder date because the date is derived from
                                // the grouping keys.
                                if (string.IsNullOrEmpty(lichNhanTin.HO_TEN))
                                {
                                    lichNhanTin.DICH_VU_DANG_KY_ID = dichVuDangKyId;
                                    lichNhanTin.DICH_VU_ID = item.DICH_VU_ID;
                                    lichNhanTin.DOI_TUONG_ID = item.DOI_TUONG_ID;
                                    lichNhanTin.HO_TEN = item.HO_TEN;
                                    lichNhanTin.NGAY_SINH = item.NGAY_SINH;
                                    lichNhanTin.SO_DIEN_THOAI = item.SO_DIEN_THOAI.Trim();
                                    lichNhanTin.TEN_DICH_VU = item.TEN_DICH_VU;
                                    lichNhanTin.THOI_GIAN_NHAC = item.THOI_GIAN_NHAC;
                                    lichNhanTin.TRANG_THAI_GUI = 0;
                                }

                                // Each detail id is appended with a leading comma. For ids 11 and
                                // 12 the value grows from null to ",11" and then ",11,12". The
                                // first comma is stripped after the loop.
                                lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET = lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET + "," + item.DICH_VU_CHI_TIET_ID.ToString();
                                if (khangNguyen.Length == 0)
                                {
                                    // Builds the vaccine list shown in the message, for example
                                    // "BCG 1, OPV 1" from the vaccine name and dose order of each
                                    // row.
                                    khangNguyen.AppendFormat("{0} {1}", item.TEN_VACXIN, item.THU_TU_MUI_TIEM);
                                }
                                else
                                {
                                    khangNguyen.AppendFormat(", {0} {1}", item.TEN_VACXIN, item.THU_TU_MUI_TIEM);
                                }
                            }
                            // The template text is chosen by the agent of this registration, not
                            // by userInfo.
                            lichNhanTin.NOI_DUNG = await GetNoiDungNhacLich(daiLyId, lichNhanTin.HO_TEN, khangNguyen.ToString());
                            // Stores an accent-free copy of the Vietnamese text next to the
                            // original.
                            lichNhanTin.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(lichNhanTin.NOI_DUNG);
                            // Removes the single leading comma, turning ",11,12" into "11,12".
                            lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET = lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET.Remove(0, 1);
                            // Reminder records sit outside the Oracle transaction, so they are
                            // only collected here and written once the later steps have passed.
                            dsLichNhanTin.Add(lichNhanTin);
                        }

                        // The activation text is built from the registration id. An empty result
                        // is thrown inside this try, so it reaches the catch below, which logs it
                        // and throws the generic reminder error.
                        noiDungKichHoat = await GetNoiDungTinNhanKichHoatNew(dichVuDangKyId);
                        
                        if (string.IsNullOrEmpty(noiDungKichHoat))
                        {
                            transaction.Rollback();
                            log.Error("Lỗi dịch vụ đăng ký . Chi tiết: themDuLieuDangKyQuery");
                            throw new Exception("Không thể tạo nội dung lịch nhắn nhở tiêm chủng cho đối tượng");
                        }

                        foreach (var lichNhanTinDaTao in dsLichNhanTin)
                        {
                            // Each prepared reminder is written to the reminder store one by one,
                            // and only after every group has been built and the activation text
                            // exists.
                            lntBusiness.InsertOne(lichNhanTinDaTao);
                        }
                    } catch (Exception ex)
                    {
                        // Any failure in template lookup, activation text or reminder writes
                        // undoes the Oracle work, including the fee deduction. The original
                        // exception message goes only to the log.
                        transaction.Rollback();
                        log.Error(string.Format("Lỗi tạo lịch nhắc nhở tiêm chủng cho đối tượng {0}. Chi tiết: {1}", DoiTuongId, ex.Message));
                        throw new Exception("Không thể tạo lịch nhắn nhở tiêm chủng cho đối tượng");
                    }
                }
                #endregion

                #endregion

                // The commit happens before the invitation records, so a failure in that later
                // step cannot undo the registration or the charge.
                transaction.Commit();

                //Tao ket hoach hen, tiem, tinh lich trong coso tiem
                try
                {
                    // The invitation step uses its own context and catches its own exceptions. The
                    // facility id comes from the caller's userInfo.
                    await TaoBanGhiTinNhanMoiTiemDangKyBoSung(DoiTuongId, (int)userInfo.CoSoTiemID, userInfo.UserID);
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    log.ErrorFormat("Lỗi tạo bản ghi mời tiêm khi Lập kế hoạch tiêm. Chi tiết: {0}", ex.Message);
                }
                // The phone is returned in its normalized local form, which may differ from what
                // the caller passed in.
                return new Tuple<string, string, decimal>(sdtNhanTin, noiDungKichHoat, dichVuDangKyId);
            }
        }

        /// <summary>
        /// Lay noi dung tin nhan nhac nho
        /// </summary>
        /// <param name="DaiLyId"></param>
        /// <param name="HoTen"></param>
        /// <param name="TenKhangNguyen"></param>
        /// <returns></returns>
        private async Task<string> GetNoiDungNhacLich(decimal DaiLyId, string HoTen, string TenKhangNguyen)
        {
            // -1 selects the general template that is used when the agent has none of its own.
            int coSoTongId = -1;
            // Looks up the name and phone of the vaccination facility linked to the agent. These
            // values fill the {TEN_CO_SO} and {SO_DIEN_THOAI} placeholders.
            var thongTinCoSoQry = @"select b.TENCOSO TEN_CO_SO, b.DIENTHOAI SO_DIEN_THOAI from DAI_LY a
                                    join COSOTIEMCHUNG b on a.CO_SO_ID = b.COSO_ID where  a.DAI_LY_ID = :DAI_LY_ID";

            List<OracleParameter> parameter = new List<OracleParameter>();
            parameter.Add(new OracleParameter("DAI_LY_ID", DaiLyId));
            var thongTinCs = await context.Database.SqlQuery<DichVuDangKyBO>(thongTinCoSoQry, parameter.ToArray()).FirstOrDefaultAsync();

            MauTinNhanBusiness mauTinNhanBusiness = new MauTinNhanBusiness();
            // lay noi dung theo dai ly
            string noiDungMauTinNhan = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(DaiLyId, (int)LoaiTinNhanEnum.NHAC_LICH);
            // lay noi dung tong
            if (string.IsNullOrEmpty(noiDungMauTinNhan))
            {
                // The agent's own reminder template takes priority, and the general template is
                // read only when the agent's lookup returns null or empty. The placeholders are
                // then replaced in turn, so "{HO_TEN}" with HoTen "An" becomes "An" wherever it
                // appears.
                noiDungMauTinNhan = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(coSoTongId, (int)LoaiTinNhanEnum.NHAC_LICH);
            }

            // Noi dung mau: Bé {HO_TEN} cần lên lịch tiêm tiếp theo.Các mũi tiêm hiện tại gồm:\n{KHANG_NGUYEN}

            return noiDungMauTinNhan.Replace("{HO_TEN}", HoTen)
                .Replace("{KHANG_NGUYEN}", TenKhangNguyen).ToString()
                .Replace("{TEN_CO_SO}",thongTinCs.TEN_CO_SO).ToString()
                .Replace("{SO_DIEN_THOAI}",thongTinCs.SO_DIEN_THOAI).ToString();
        }

        /// <summary>
        /// Creates invitation messages for the first upcoming injections of a newly registered
        /// subject. It is skipped for dates already in the past and for any list entry and phone
        /// that already has a record. Any exception is logged and swallowed, so callers never see
        /// it fail.
        /// </summary>
        public async Task TaoBanGhiTinNhanMoiTiemDangKyBoSung(decimal doiTuongId, int coSoId, decimal nguoiTao)
        {
            try
            {
                // Uses a separate Entities context rather than the class's context. This lets it
                // run after the registration transaction has been committed.
                using (Model.TCMR.Entities context = new Model.TCMR.Entities())
                {
                    TinNhanMoiTiemOrcBusiness tinNhanBusiness = new TinNhanMoiTiemOrcBusiness();
                    DanhSachTreTiemBusiness dstBusiness = new DanhSachTreTiemBusiness(context);
                    var danhSachMoiTiemDauTien = await dstBusiness.GetTinNhanMoiTiemChoDoiTuongMoiDangKy(doiTuongId);
                    if (danhSachMoiTiemDauTien != null && danhSachMoiTiemDauTien.Count > 0)
                    {
                        // An entry is skipped when its planned date lies before today. For
                        // example, with today the 10th, a date of the 9th gives 1 day and is
                        // skipped, while a date of the 10th gives 0 and is kept. A null planned
                        // date throws here and ends in the outer catch.
                        foreach (ThongTinDoiTuongMoiTiem item in danhSachMoiTiemDauTien)
                        {
                            // neu ngay hien tai lon hon ngay du dinh tiem khong tao ban ghi mo tiem
                            if ((DateTime.Now.Date - item.NgayDuDinhTiem.Value.Date).TotalDays > 0)
                                continue;

                            // The existing-record check is keyed by the list entry id and the
                            // phone, which keeps repeated calls from inserting the same invitation
                            // twice.
                            var moiTiem = await tinNhanBusiness.KiemTraBanGhiMoiTiemTheoSDT(item.DanhSachTreTiemID, item.SoDienThoai);
                            // Chua ton tai thi insert vao
                            if (moiTiem == null)
                            {
                                moiTiem = new TinNhanMoiTiemBO();
                                // The ids are stored as unsigned 64-bit values. Convert.ToUInt64
                                // throws on a negative input, and that exception ends the whole
                                // loop through the outer catch.
                                moiTiem.DOI_TUONG_ID = Convert.ToUInt64(item.DoiTuongID);
                                moiTiem.CO_SO_TAO = Convert.ToUInt64(coSoId);
                                moiTiem.NGUOI_TAO = Convert.ToUInt64(nguoiTao);
                                moiTiem.IS_ACTIVE = 0;
                                moiTiem.NGAY_TAO = DateTime.Now;
                                moiTiem.NGAY_DU_DINH_TIEM = item.NgayDuDinhTiem.Value;
                                moiTiem.DANH_SACH_TRE_TIEM_ID = Convert.ToUInt64(item.DanhSachTreTiemID);
                                moiTiem.SO_DIEN_THOAI = item.SoDienThoai.Trim();
                                moiTiem.NOI_DUNG = item.NoiDung;
                                // As with reminders, an accent-free copy of the message text is
                                // stored next to the original.
                                moiTiem.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(moiTiem.NOI_DUNG);
                                moiTiem.TRANG_THAI = 0;
                                // Each invitation is inserted individually. Entries written before
                                // a later failure are kept, because there is no transaction around
                                // these inserts.
                                tinNhanBusiness.InsertOne(moiTiem);
                            }
                        }
                    }
                    // The connection is closed explicitly before the using block disposes the
                    // context.
                    context.Database.Connection.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the full exception and not rethrown.
                log.Error("TaoBanGhiTinNhanMoiTiemDangKyBoSung", ex);
            }
        }

        public void TaoBanGhiTinNhanMoiTiem(decimal doiTuongId)
        {
        }

        #region huy dang ky dich vu tieng coi
        /// <summary>
        /// Picks the cancellation routine from the wallet type recorded on the registration, so the
        /// refund goes back to the same balance the fee was taken from. The user id and optional
        /// registration id are passed through unchanged.
        /// </summary>
        public async Task HuyDangKyDichVu(DICH_VU_DANG_KY dvdk, decimal userId, decimal? dichVuDangKyId)
        {
            //neu dang ky dang ky o trung tam huyen phuong thanh toan tien thi hoan tien lai cho dai ly
            if (dvdk.LOAI_VI == WalletTypeConstant.The_Cao)
            {
                // Scratch-card wallet registrations are cancelled and refunded through the
                // scratch-card routine.
                await HuyDangKyDichVuThanhToanBangTheCao(dvdk, userId, dichVuDangKyId);
            }
            else if (dvdk.LOAI_VI == WalletTypeConstant.Viettel_Pay)
            {
                // Viettel Pay registrations are handled by their own routine, matching the
                // separate VTPAY balance column used at registration.
                await HuyDangKyDichVuThanhToanBangViettelPay(dvdk, userId, dichVuDangKyId);
            }
            else
            {
                // An unknown wallet type is logged with its value, and the user gets a generic
                // message asking them to contact customer care.
                log.Error(string.Format("Huy dich vu khong thanh cong. Loai vi = {0} khong hop le", dvdk.LOAI_VI));
                throw new UserFriendlyException("Không thể hủy dịch vụ. Vui lòng liên hệ với bộ phận Chăm sóc khách hàng.");
            }
        }
        #endregion
    }
}
