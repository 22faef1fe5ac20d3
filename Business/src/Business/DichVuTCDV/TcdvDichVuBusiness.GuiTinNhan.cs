/*
 * Sends SMS messages on behalf of an agent (dl), found from a facility id, and tops up that
 * agent's balance with a card code and serial. Every method first resolves the agent through
 * GetDaiLyByCoSoId. GuiTinNhanTheoGoi checks a package subscription, sends through
 * NiisCore.BulkSms and logs the attempt without charging anything. GuiTinNhanChuDong prices the
 * text by segment count, debits one of two TCDV_DAI_LY balance columns inside a transaction,
 * sends, and on success writes a send-history row and a TCDV_BIEN_DONG_SO_DU balance-change row
 * before committing. NapTien calls PaymentServiceClient.Topup2, always logs the result, and on
 * code "00" credits SO_DU_TAI_KHOAN, logs the change and returns the new balance; SoDuTaiKhoan
 * only reads that balance.
 */
using Business.CommonBusiness.DichVuTCDV;
using Business.CommonHelper;
using Business.NiisSmsGateway;
using Dapper;
using Newtonsoft.Json;
using Payment.Utility.Object;
using LoaderObject = Payment.Utility.Object.LoaderObject;
using System;
using System.Data;
using System.Linq;

namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<Object>
    {
        #region Tin nhắn
        /// <summary>
        /// Sends one message to a subscriber whose package is found for this agent, then logs the
        /// attempt in TCDV_LICH_SU_GUI_TIN whatever its outcome; no balance is charged here. Checks
        /// run in this order: agent exists, maDoiTuong is not empty, subscription exists, and each
        /// failure throws ArgumentException before anything is sent.
        /// </summary>
        public void GuiTinNhanTheoGoi(string maDoiTuong, string soDienThoai, string noiDung, decimal? coSoId, decimal? userId)
        {
            // coSoId must have a value; reading .Value on a null throws InvalidOperationException
            // before any check below runs.
            var dl = GetDaiLyByCoSoId(coSoId.Value);
            if (dl == null)
                throw new ArgumentException("Cơ sở chưa được đăng ký làm đại lý");
            TcdvDichVuDangKyBO sms = null;
            if (!string.IsNullOrEmpty(maDoiTuong))
            {
                // The lookup is scoped by object code, phone number and the agent's DaiLyId; a
                // null result stops the method before the gateway is called.
                sms = GetThueBaoSMS(maDoiTuong, soDienThoai, dl.DaiLyId.Value);
                if (sms == null)
                    throw new ArgumentException("Thuê bao chưa đăng ký dịch vụ hoặc đã quá thời gian sử dụng");
                NiisCore.BulkSms client = new NiisCore.BulkSms();
                var messageId = "";
                // Send returns a status code and outputs messageId; only 1 is treated as success
                // below, and otherwise messageId carries the text used as the exception message.
                long result = client.Send(soDienThoai, noiDung, out messageId);

                // The history row is written before the status check, so failed sends are recorded
                // too, with the raw status in TRANG_THAI.
                using (IDbConnection dbConnection = GetDbConnection())
                {
                    dbConnection.Open();
                    string sql = @"INSERT
                                                INTO TCDV_LICH_SU_GUI_TIN
                                                (
                                                DICH_VU_DANG_KY_ID,
                                                DOI_TUONG_ID,
                                                SO_DIEN_THOAI,
                                                NOI_DUNG,
                                                NGAY_GUI,
                                                NGUOI_GUI,
                                                TRANG_THAI, 
                                                MA_DOI_TUONG, CO_SO_ID, DAI_LY_ID, SO_TIN_NHAN
                                                )
                                                VALUES
                                                (
                                                :DichVuDangKyId,
                                                :DoiTuongId,
                                                :SoDienThoai,
                                                :NoiDung,
                                                sysdate,
                                                :UserId,
                                                :TrangThai,
                                                :MaDoiTuong, :CoSoId, :DaiLyId, :SoTinNhan
                                                )";
                    DynamicParameters parameters = new DynamicParameters();
                    parameters.Add("DichVuDangKyId", sms != null? sms.DichVuDangKyId: null);
                    parameters.Add("DoiTuongId", sms != null? sms.DoiTuongId: null);
                    parameters.Add("SoDienThoai", soDienThoai);
                    parameters.Add("NoiDung", noiDung);
                    parameters.Add("UserId", userId);
                    parameters.Add("TrangThai", result);
                    parameters.Add("MaDoiTuong", sms.MaDoiTuong);
                    parameters.Add("CoSoId", coSoId);
                    parameters.Add("DaiLyId", dl.DaiLyId);
                    // The segment count is computed on CommonConvert.ConvertToUnSign(noiDung) and
                    // the phone number, the same way GuiTinNhanChuDong prices a message.
                    parameters.Add("SoTinNhan", client.CalculateNumberOfMessages(CommonConvert.ConvertToUnSign(noiDung), soDienThoai));
                    int nRows = dbConnection.Execute(sql, param: parameters);
                    // A zero row count is only logged; the message has already gone out and
                    // nothing is undone.
                    if (nRows == 0)
                        log.ErrorFormat("Khong the tao ban ghi lich su gui tin cho so dien thoai {0} va ma doi tuong {1}", soDienThoai, maDoiTuong);
                    dbConnection.Close();
                }
                // Throws only after the connection is disposed, so the history row stays and the
                // caller sees the gateway's messageId text as the error.
                if (result != 1)
                    throw new ArgumentException(messageId);
            }
            else
                throw new ArgumentException("Mã đối tượng không được để trống");
        }

        /// <summary>
        /// Charges the agent per segment from the wallet chosen by LoaiVi (2 selects
        /// SO_DU_TAI_KHOAN_VTPAY, any other value SO_DU_TAI_KHOAN), then sends, then records
        /// history and a balance-change row. The debit is made before the send inside a
        /// transaction, so a failed send rolls it back and the balance is left as it was.
        /// </summary>
        public void GuiTinNhanChuDong(string soDienThoai, string noiDung, decimal? coSoId, decimal? userId, int LoaiVi)
        {
            var dl = GetDaiLyByCoSoId(coSoId.Value);
            if (dl == null)
                throw new ArgumentException("Cơ sở chưa được đăng ký làm đại lý");

            NiisCore.BulkSms client = new NiisCore.BulkSms();
            var soTinNhan = client.CalculateNumberOfMessages(CommonConvert.ConvertToUnSign(noiDung), soDienThoai);
            // The price is 1000 per segment: a text counted as 3 segments gives soTien 3000.
            decimal soTien = soTinNhan * 1000;

            // This early check uses the balances loaded with dl and covers only LoaiVi 1 and 2;
            // any other value passes here and is debited from SO_DU_TAI_KHOAN by the UPDATE below,
            // whose own guard repeats the check against the current row.
            if ((dl.SoDuTaiKhoan  < soTien && LoaiVi == 1) || (dl.SoDuTaiKhoanVtpay < soTien && LoaiVi == 2))
                throw new ArgumentException("Số dư tài khoản không đủ để gửi tin nhắn" + soDienThoai + "|" + noiDung + "|" + coSoId+ "|" + userId + "|" + LoaiVi);



            using (IDbConnection dbConnection = GetDbConnection())
            {
                dbConnection.Open();

                // The balance before the debit is read for the chosen wallet, so the
                // balance-change row can hold both the before and the after values.
                var SoDuTruocGiaoDich = LaySoDuTaiKhoan(dl.DaiLyId, LoaiVi);

                // The transaction covers the debit, so a failed debit or a failed send can be
                // rolled back before any money is taken.
                IDbTransaction transaction = dbConnection.BeginTransaction();

                string sql = "";
                // Each UPDATE requires the balance to be at least soTien, so a spend that lowered
                // it after the check above makes the update touch no rows instead of driving the
                // balance negative.
                if (LoaiVi == 2)
                    sql = @"UPDATE TCDV_DAI_LY
                                                            SET SO_DU_TAI_KHOAN_VTPAY = SO_DU_TAI_KHOAN_VTPAY - :SoTien,
                                                              NGAY_SUA          = sysdate,
                                                              NGUOI_SUA         = :UserId
                                                            WHERE IS_ACTIVE     = 0
                                                            AND DAI_LY_ID       = :DaiLyID 
                                                            AND SO_DU_TAI_KHOAN_VTPAY >= :SoTien";
                else
                    sql = @"UPDATE TCDV_DAI_LY
                                                            SET SO_DU_TAI_KHOAN = SO_DU_TAI_KHOAN - :SoTien,
                                                              NGAY_SUA          = sysdate,
                                                              NGUOI_SUA         = :UserId
                                                            WHERE IS_ACTIVE     = 0
                                                            AND DAI_LY_ID       = :DaiLyID 
                                                            AND SO_DU_TAI_KHOAN >= :SoTien";

                DynamicParameters parametersDaiLy = new DynamicParameters();
                parametersDaiLy.Add("SoTien", soTien);
                parametersDaiLy.Add("UserId", userId);
                parametersDaiLy.Add("DaiLyId", dl.DaiLyId);
                int nRows = dbConnection.Execute(sql, parametersDaiLy, transaction);
                // Zero rows means no agent row matched DAI_LY_ID with IS_ACTIVE = 0, or the
                // balance was short; the debit is rolled back and nothing is sent.
                if (nRows == 0)
                {
                    log.ErrorFormat("Không thể trừ số tiền {0} vào tài khoản gốc của đại lý {1}", soTien, dl.DaiLyId );
                    transaction.Rollback();
                    throw new ArgumentException(string.Format("Tai khoan cua dai ly {0} khong du de gui tin nhan toi so dien thoai {1} voi noi dung {2}",dl,soDienThoai,noiDung));
                }

                var messageId = "";
                // The message goes out only after the debit has succeeded; status 1 is the only
                // value taken as success.
                long result = client.Send(soDienThoai, noiDung, out messageId);

                if (result == 1)
                {
                    // The id is drawn from the sequence first so it can be put in this row and
                    // also in the balance-change META_DATA below.
                    var lichSuGuiTinId = this.GetNextSEQValue("TCDV_LICH_SU_GUI_TIN_SEQ");
                    sql = @"INSERT
                                                INTO TCDV_LICH_SU_GUI_TIN
                                                (
                                                LICH_SU_GUI_TIN_ID,
                                                SO_DIEN_THOAI,
                                                NOI_DUNG,
                                                NGAY_GUI,
                                                NGUOI_GUI,
                                                TRANG_THAI, 
                                                CO_SO_ID, DAI_LY_ID, SO_TIN_NHAN, SO_TIEN, LOAI_VI, MA_CONG_TAC_VIEN
                                                )
                                                VALUES
                                                (
                                                :LICH_SU_GUI_TIN_ID,
                                                :SoDienThoai,
                                                :NoiDung,
                                                sysdate,
                                                :UserId,
                                                :TrangThai,
                                                :CoSoId, :DaiLyId, :SoTinNhan, :SoTien, :LoaiVi, :MaCTV
                                                )";
                    DynamicParameters lichSuGuiTinParameters = new DynamicParameters();
                    lichSuGuiTinParameters.Add("LICH_SU_GUI_TIN_ID", lichSuGuiTinId);
                    lichSuGuiTinParameters.Add("SoDienThoai", soDienThoai);
                    lichSuGuiTinParameters.Add("NoiDung", noiDung);
                    lichSuGuiTinParameters.Add("UserId", userId);
                    lichSuGuiTinParameters.Add("TrangThai", result);
                    lichSuGuiTinParameters.Add("CoSoId", coSoId);
                    lichSuGuiTinParameters.Add("DaiLyId", dl.DaiLyId);
                    lichSuGuiTinParameters.Add("SoTinNhan", soTinNhan);
                    lichSuGuiTinParameters.Add("SoTien", soTien);
                    lichSuGuiTinParameters.Add("LoaiVi", LoaiVi);
                    lichSuGuiTinParameters.Add("MaCTV", dl.MaCongTacVien);
                    nRows = dbConnection.Execute(sql, param: lichSuGuiTinParameters);

                    // A failed history insert is only logged and does not stop the balance-change
                    // insert or the commit.
                    if (nRows == 0)
                        log.ErrorFormat("Khong the tao ban ghi lich su gui tin. So dien thoai: {0}, Noi dung: {1}", soDienThoai, noiDung);

                    var bienDongSoDuId = this.GetNextSEQValue("TCDV_BIEN_DONG_SO_DU_SEQ");
                    string sqlBienDongSoDu = "";
                    // SO_DU_SAU_GIAO_DICH is filled by a subquery on the same wallet column the
                    // UPDATE debited, chosen by the same LoaiVi test, and LOAI_GIAO_DICH is the
                    // fixed value 4 in both variants.
                    if (LoaiVi == 2)
                        sqlBienDongSoDu = @"INSERT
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
                                        :P_SO_TIEN,
                                        :P_SO_DU_TRUOC_GIAO_DICH,
                                        (select SO_DU_TAI_KHOAN_VTPAY from TCDV_DAI_LY where DAI_LY_ID = :P_DAILYID),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        4,
                                        :P_DAI_LY_ID,
                                        :P_LOAI_VI
                                      ) ";
                    else
                        sqlBienDongSoDu = @"INSERT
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
                                        :P_SO_TIEN,
                                        :P_SO_DU_TRUOC_GIAO_DICH,
                                        (select SO_DU_TAI_KHOAN from TCDV_DAI_LY where DAI_LY_ID = :P_DAILYID),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        4,
                                        :P_DAI_LY_ID,
                                        :P_LOAI_VI
                                      ) ";

                    // META_DATA links the change to the history row and is built by concatenation,
                    // so its keys are unquoted: id 123 gives [{LICH_SU_GUI_TIN_ID:123}].
                    var metaData = "[{LICH_SU_GUI_TIN_ID:" + lichSuGuiTinId.ToString() + "}]";
                    DynamicParameters bienDongSoDuParameters = new DynamicParameters();
                    bienDongSoDuParameters.Add("P_TCDV_BIEN_DONG_SO_DU_ID", bienDongSoDuId);
                    // The amount is stored negated because it is a debit: with a before balance of
                    // 50000 and soTien 3000 the row holds SO_TIEN -3000 and SO_DU_TRUOC_GIAO_DICH
                    // 50000. NapTien stores a positive credit instead.
                    bienDongSoDuParameters.Add("P_SO_TIEN", (soTien * -1));
                    bienDongSoDuParameters.Add("P_SO_DU_TRUOC_GIAO_DICH", SoDuTruocGiaoDich);
                    // The same agent id is bound twice, once as P_DAILYID for the after-balance
                    // subquery and once as P_DAI_LY_ID for the DAI_LY_ID column.
                    bienDongSoDuParameters.Add("P_DAILYID", dl.DaiLyId);
                    bienDongSoDuParameters.Add("P_META_DATA", metaData);
                    bienDongSoDuParameters.Add("P_NGUOI_TAO", userId);
                    bienDongSoDuParameters.Add("P_DAI_LY_ID", dl.DaiLyId);
                    bienDongSoDuParameters.Add("P_LOAI_VI", LoaiVi);
                    dbConnection.Execute(sqlBienDongSoDu, param: bienDongSoDuParameters);

                    // The commit makes the debit permanent only after the send and both inserts
                    // have run.
                    transaction.Commit();
                }
                else
                {
                    // On a failed send the method rolls back, logs and then throws with the
                    // gateway's message id text, as GuiTinNhanTheoGoi does.
                    transaction.Rollback();
                    log.ErrorFormat("Loi gui tin nhan toi so dien thoai: {0}, noi dung: {1}. Chi tiet: {2}", soDienThoai, noiDung, messageId);
                    throw new ArgumentException(messageId);
                }
            }
        }

        #endregion

        #region Nạp tiền

        /// <summary>
        /// Nap tien vao tai khoan
        /// </summary>
        /// <param name="userName">userName cua nguoi dung</param>
        /// <param name="userId">UserId cua nguoi dung</param>
        /// <param name="coSoId">Id cua co so</param>
        /// <param name="maTheCao">Ma the cao</param>
        /// <param name="soSeri">So Seri</param>
        /// <returns>Tuple chua so tien dc napvaf so tien moi nhat</returns>
        /// <example>new Tuple(10000, 150000)</example>
        public Tuple<decimal, decimal> NapTien(string userName, string userId, decimal coSoId, string maTheCao, string soSeri)
        {
            // The card code is checked before the serial, and whitespace-only input counts as
            // empty; both values are trimmed when they are stored.
            if (string.IsNullOrWhiteSpace(maTheCao))
                throw new ArgumentException("Bạn phải nhập Mã thẻ cào");
            else if (string.IsNullOrWhiteSpace(soSeri))
                throw new ArgumentException("Bạn phải nhập số Seri");

            // The agent is resolved before the payment service is called, so an unregistered
            // facility never reaches Topup2.
            var dl = GetDaiLyByCoSoId(coSoId);
            if (dl == null)
                throw new ArgumentException("Cơ sở chưa được đăng ký làm đại lý");

            PaymentServiceClient client = new PaymentServiceClient();
            LoaderObject.TopupLoaderResult result;
            try
            {
                // An exception from Topup2 propagates after the finally block, and then no history
                // row is written.
                result = client.Topup2(maTheCao, soSeri);
            }
            finally
            {
                // The client is closed whether Topup2 returns or throws; if Close itself throws,
                // Abort releases the channel instead.
                try { client.Close(); } catch { client.Abort(); }
            }

            // A history row is inserted for every card result, success or not, and its id is
            // reused in the balance-change META_DATA.
            var lichSuNapTienId = this.GetNextSEQValue("TCDV_LICH_SU_NAP_TIEN_SEQ");
            string sql = @"INSERT
                                                INTO TCDV_LICH_SU_NAP_TIEN
                                                  (
                                                    LICH_SU_NAP_TIEN_ID,
                                                    DAI_LY_ID,
                                                    NGAY_NAP,
                                                    MA_THE_CAO,
                                                    SO_SERI,
                                                    SO_TIEN,
                                                    MESSAGE, CODE,
                                                    TOP_UP_RESULT,
                                                    TEN_DANG_NHAP,
                                                    MA_CONG_TAC_VIEN
                                                  )
                                                  VALUES
                                                  (
                                                    :LICH_SU_NAP_TIEN_ID,
                                                    :DaiLyId,
                                                    sysdate,
                                                    :MaTheCao,
                                                    :SoSeri,
                                                    :SoTien,
                                                    :Message, :Code,
                                                    :TopUpResult,
                                                    :TenDangNhap,
                                                    :MaCongTacVien
                                                  )";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("LICH_SU_NAP_TIEN_ID", lichSuNapTienId);
            parameters.Add("DaiLyId", dl.DaiLyId);
            parameters.Add("MaTheCao", maTheCao.Trim());
            parameters.Add("SoSeri", soSeri.Trim());
            parameters.Add("SoTien", result.Amount);
            parameters.Add("Message", result.ErrorMessage);
            parameters.Add("Code", result.ErrorCode);
            // The whole gateway result is kept as JSON next to the separate amount, message and
            // code columns.
            parameters.Add("TopUpResult", JsonConvert.SerializeObject(result));
            parameters.Add("TenDangNhap", userName);
            parameters.Add("MaCongTacVien", dl.MaCongTacVien);
            using (IDbConnection dbConnection = GetDbConnection())
            {
                // The before balance is read with wallet type 1, which matches the SO_DU_TAI_KHOAN
                // column that the credit below updates.
                var SoDuTruocGiaoDich = LaySoDuTaiKhoan(dl.DaiLyId, 1);

                dbConnection.Open();
                int rows = dbConnection.Execute(sql, param: parameters);

                // Later statements run on this closed connection; Dapper opens it for each call
                // and closes it again afterwards.
                dbConnection.Close();
                // A failed history insert is only logged; the credit below still runs when the
                // card result is a success.
                if (rows == 0)
                {
                    log.ErrorFormat("Loi tao ban ghi lich su nap tien. Chi tiet: Co So - {0}, So Seri - {1}", coSoId, soSeri);
                }

                // Only ErrorCode "00" credits the balance; any other code throws with the
                // gateway's ErrorMessage after the history row has been saved.
                if (result.ErrorCode == "00")
                {
                    // The credit has no balance guard and simply adds result.Amount: a balance of
                    // 150000 with a 10000 card becomes 160000.
                    sql = "UPDATE TCDV_DAI_LY SET SO_DU_TAI_KHOAN = SO_DU_TAI_KHOAN + :Amount, NGAY_SUA = sysdate, NGUOI_SUA = :UserId WHERE IS_ACTIVE = 0 AND DAI_LY_ID = :DaiLyId";
                    dbConnection.Execute(sql, new { Amount = result.Amount, UserId = userId, DaiLyId = dl.DaiLyId });

                    var bienDongSoDuId = this.GetNextSEQValue("TCDV_BIEN_DONG_SO_DU_SEQ");
                    var sqlBienDongSoDu = @"INSERT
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
                                        DAI_LY_ID
                                      )
                                      VALUES
                                      (
                                        :P_TCDV_BIEN_DONG_SO_DU_ID,
                                        Sysdate,
                                        :P_SO_TIEN,
                                        :P_SO_DU_TRUOC_GIAO_DICH,
                                        (select SO_DU_TAI_KHOAN from TCDV_DAI_LY where DAI_LY_ID = :P_DAILYID),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        1,
                                        :P_DAI_LY_ID
                                      ) ";

                    // The top-up change uses LOAI_GIAO_DICH 1 and writes no LOAI_VI column, and
                    // its META_DATA holds the top-up history id under the key
                    // TCDV_LICH_SU_GIAO_DICH, e.g. [{TCDV_LICH_SU_GIAO_DICH:45}].
                    var metaData = "[{TCDV_LICH_SU_GIAO_DICH:" + lichSuNapTienId.ToString() + "}]";
                    DynamicParameters bienDongSoDuParameters = new DynamicParameters();
                    bienDongSoDuParameters.Add("P_TCDV_BIEN_DONG_SO_DU_ID", bienDongSoDuId);
                    // The amount is stored positive here, unlike the negated debit in
                    // GuiTinNhanChuDong.
                    bienDongSoDuParameters.Add("P_SO_TIEN", result.Amount);
                    bienDongSoDuParameters.Add("P_SO_DU_TRUOC_GIAO_DICH", SoDuTruocGiaoDich);
                    bienDongSoDuParameters.Add("P_DAILYID", dl.DaiLyId);
                    bienDongSoDuParameters.Add("P_META_DATA", metaData);
                    bienDongSoDuParameters.Add("P_NGUOI_TAO", userId);
                    bienDongSoDuParameters.Add("P_DAI_LY_ID", dl.DaiLyId);
                    dbConnection.Execute(sqlBienDongSoDu, param: bienDongSoDuParameters);

                    // The balance is read back after the credit so the result pairs the card
                    // amount with the new balance, e.g. (10000, 160000); QueryFirst throws if no
                    // row matches.
                    sql = "SELECT SO_DU_TAI_KHOAN FROM TCDV_DAI_LY WHERE IS_ACTIVE = 0 AND DAI_LY_ID = :DaiLyId";
                    var soDu = dbConnection.QueryFirst<decimal>(sql, new { DaiLyId = dl.DaiLyId });
                    dbConnection.Close();
                    return Tuple.Create<decimal, decimal>(result.Amount, soDu);
                }
                else
                    throw new ArgumentException(result.ErrorMessage);
            }
        }


        /// <summary>
        /// Lay so du tai khoan theo Co so
        /// </summary>
        /// <param name="coSoId">Id co so</param>
        /// <returns>So du</returns>
        /// <example>120000</example>
        public decimal SoDuTaiKhoan(decimal coSoId)
        {
            // Only SO_DU_TAI_KHOAN is read; the VTPAY balance used by GuiTinNhanChuDong when
            // LoaiVi is 2 is not part of this result.
            var dl = GetDaiLyByCoSoId(coSoId);

            using (IDbConnection dbConnection = GetDbConnection())
            {
                // The connection is never opened explicitly; Dapper opens it for the query, and
                // QueryFirst throws when no agent row matches IS_ACTIVE = 0.
                string sql = "SELECT SO_DU_TAI_KHOAN FROM TCDV_DAI_LY WHERE IS_ACTIVE = 0 AND DAI_LY_ID = :DaiLyId";
                return dbConnection.QueryFirst<decimal>(sql, new { DaiLyId = dl.DaiLyId });
            }
        }
        #endregion
    }
}
