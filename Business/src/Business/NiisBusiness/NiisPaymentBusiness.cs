/*
 * Runs an agent's wallet top-up as three steps that share one TCDV_LICH_SU_NAP_TIEN_VTPAY row,
 * keyed by ORDER_ID. GetQrCode inserts that row and hands out a signed QR string. VerifyData and
 * GetResult load the row through TimDonHang and check the gateway's check_sum with KyDuLieu. Both
 * reject a row already at the paid status. GetResult writes the outcome and may raise the agent's
 * balance, and both answer through TraLoi.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Business.Business.DichVuTCDV;
using Business.CommonBusiness.DichVuTCDV;
using Business.Exceptions;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// Top-up of an agent's wallet account (TCDV_DAI_LY.SO_DU_TAI_KHOAN_VTPAY) through the
    /// payment gateway: an order is opened with a QR code, the gateway verifies it, then reports
    /// the result; only a paid result credits the account, once. The merchant code and the key
    /// that signs every message (check_sum) come from the settings VTPAY_MERCHANT_CODE and
    /// VTPAY_HASH_KEY.
    /// </summary>
    public class NiisPaymentBusiness : GenericBussiness<TCDV_LICH_SU_NAP_TIEN_VTPAY>
    {
        /// <summary>
        /// Reply error_code values: CHAP_NHAN when the request passed every check, TU_CHOI
        /// otherwise.
        /// </summary>
        private const string CHAP_NHAN = "00";
        private const string TU_CHOI = "01";
        /// <summary>
        /// PAYMENT_STATUS value of a paid order. VerifyData and GetResult reject an order already
        /// at this value before any update, so a repeated paid result cannot credit the balance
        /// again.
        /// </summary>
        private const short DA_THANH_TOAN = 1;

        /// <summary>
        /// Read from the settings on every access, so a changed setting applies to the next order.
        /// </summary>
        private static string MaNhaCungCap => ConfigurationManager.AppSettings["VTPAY_MERCHANT_CODE"];

        public async Task<PaymentQrCodeBO> GetQrCode(decimal amount, int coSoId)
        {
            // Zero and negative amounts stop here, before any lookup or insert.
            if (amount <= 0)
                throw new UserFriendlyException("Số tiền nạp không hợp lệ");
            var daiLy = new TcdvDaiLyBusiness().GetDaiLyByCoSoId(coSoId);
            if (daiLy == null)
                throw new UserFriendlyException("Cơ sở chưa có tài khoản đại lý");
            // OrderId is the agent id followed by the local time to the millisecond; for example,
            // agent 15 gives "15" and then 17 digits.
            var order = new PaymentQrCodeBO
            {
                OrderId = daiLy.DaiLyId + DateTime.Now.ToString("yyyyMMddHHmmssfff"),
                BillCode = daiLy.MaDaiLy,
                MerchantCode = MaNhaCungCap,
                Amount = amount
            };
            // The QR string holds, separated by "|": merchant code, bill code, order id, the
            // amount with no decimals, and the signature. The amount is rounded by the "0" format,
            // so 50000.6 becomes "50001". The signature covers bill code, merchant code, order id
            // and that amount text, in a different order from the displayed fields.
            order.QrCode = string.Join("|", order.MerchantCode, order.BillCode, order.OrderId, amount.ToString("0"), KyDuLieu(order.BillCode, order.MerchantCode, order.OrderId, amount.ToString("0")));
            // The insert writes no PAYMENT_STATUS, and NGAY_NAP is read again here rather than
            // reused from the order id.
            await ExecuteAsync(@"INSERT INTO TCDV_LICH_SU_NAP_TIEN_VTPAY (BILLCODE, MERCHANT_CODE, ORDER_ID, AMOUNT, DAI_LY_ID, MA_CONG_TAC_VIEN, NGAY_NAP)
                                 VALUES (:BillCode, :MerchantCode, :OrderId, :Amount, :DaiLyId, :MaCongTacVien, :NgayNap)",
                new { order.BillCode, order.MerchantCode, order.OrderId, order.Amount, daiLy.DaiLyId, daiLy.MaCongTacVien, NgayNap = DateTime.Now });
            return order;
        }

        /// <summary>
        /// Accepts an order that is ours, correctly signed and not yet paid.
        /// </summary>
        public async Task<PaymentOutput> VerifyData(PaymentVerifyDataInput input)
        {
            var order = await TimDonHang(input.order_id);
            // The signature covers bill code, merchant code and order id concatenated in that
            // order. The bill code must also match the stored row.
            bool hopLe = order != null && input.check_sum == KyDuLieu(input.billcode, input.merchant_code, input.order_id)
                && order.BILLCODE == input.billcode && order.PAYMENT_STATUS != DA_THANH_TOAN;
            // The stored amount is returned only on acceptance; a rejection sends a null
            // trans_amount.
            return TraLoi(input.billcode, input.merchant_code, input.order_id, hopLe ? order.AMOUNT : (decimal?)null, hopLe);
        }

        /// <summary>
        /// Records the outcome on the order; a paid result for the full amount credits the agent.
        /// </summary>
        public async Task<PaymentOutput> GetResult(PaymentGetResultInput input)
        {
            var order = await TimDonHang(input.order_id);
            // The conditions short-circuit, so a missing order is rejected before
            // order.PAYMENT_STATUS is read. The signed fields are bill code, merchant code, order
            // id, status, whole-number amount and gateway transaction id.
            bool hopLe = order != null && order.PAYMENT_STATUS != DA_THANH_TOAN && input.check_sum == KyDuLieu(input.billcode, input.merchant_code,
                input.order_id, input.payment_status.ToString(), input.trans_amount.ToString("0"), input.vt_transaction_id);
            if (hopLe)
            {
                // Any signed outcome is stored, paid or not. A status other than DA_THANH_TOAN
                // leaves the order open to a later result.
                await ExecuteAsync(@"UPDATE TCDV_LICH_SU_NAP_TIEN_VTPAY SET PAYMENT_STATUS = :PaymentStatus, ERROR_CODE = :ErrorCode,
                                            CUST_MSISDN = :CustMsisdn, VT_TRANSACTION_ID = :VtTransactionId WHERE ID = :Id",
                    new { PaymentStatus = input.payment_status, ErrorCode = input.error_code, CustMsisdn = input.cust_msisdn, VtTransactionId = input.vt_transaction_id, Id = order.ID });
                // Credit needs the paid status and an amount exactly equal to the stored one. A
                // paid result with another amount still stores status 1 without crediting.
                if (input.payment_status == DA_THANH_TOAN && input.trans_amount == order.AMOUNT)
                {
                    // NVL counts a missing balance as 0, so null plus 50000 gives 50000.
                    await ExecuteAsync("UPDATE TCDV_DAI_LY SET SO_DU_TAI_KHOAN_VTPAY = NVL(SO_DU_TAI_KHOAN_VTPAY, 0) + :Amount WHERE DAI_LY_ID = :DaiLyId",
                        new { Amount = order.AMOUNT, DaiLyId = order.DAI_LY_ID });
                }
            }
            // The result reply never carries an amount.
            return TraLoi(input.billcode, input.merchant_code, input.order_id, null, hopLe);
        }

        private async Task<TcdvLichSuNapTienVtpayBO> TimDonHang(string orderId)
        {
            // Returns null when no row has this ORDER_ID, and the first row returned when several
            // do.
            return (await QueryAsync<TcdvLichSuNapTienVtpayBO>(
                "SELECT ID, BILLCODE, MERCHANT_CODE, ORDER_ID, AMOUNT, PAYMENT_STATUS, DAI_LY_ID FROM TCDV_LICH_SU_NAP_TIEN_VTPAY WHERE ORDER_ID = :OrderId",
                new { OrderId = orderId })).FirstOrDefault();
        }

        private static PaymentOutput TraLoi(string billcode, string merchantCode, string orderId, decimal? amount, bool chapNhan)
        {
            // The reply signature covers bill code, error code, merchant code and order id, so it
            // changes with acceptance.
            var errorCode = chapNhan ? CHAP_NHAN : TU_CHOI;
            return new PaymentOutput
            {
                billcode = billcode,
                error_code = errorCode,
                merchant_code = merchantCode,
                order_id = orderId,
                trans_amount = amount,
                check_sum = KyDuLieu(billcode, errorCode, merchantCode, orderId)
            };
        }

        /// <summary>
        /// HMAC-SHA1 of the fields joined in order, in Base64.
        /// </summary>
        private static string KyDuLieu(params string[] duLieu)
        {
            // The key is read from VTPAY_HASH_KEY on every call.
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["VTPAY_HASH_KEY"] ?? "")))
            {
                // Fields are concatenated with no separator, so only their order separates them:
                // "A1" then "B" signs the same as "A" then "1B".
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(duLieu))));
            }
        }
    }
}
