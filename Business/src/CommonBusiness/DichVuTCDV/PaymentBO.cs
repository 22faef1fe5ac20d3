using Newtonsoft.Json;

namespace Business.CommonBusiness.DichVuTCDV
{
    /// <summary>
    /// A top-up order of an agent's wallet account, as the QR code carries it.
    /// </summary>
    public class PaymentQrCodeBO
    {
        [JsonProperty("order_id")]
        public string OrderId { get; set; }
        [JsonProperty("billcode")]
        public string BillCode { get; set; }
        [JsonProperty("merchant_code")]
        public string MerchantCode { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("qr_code")]
        public string QrCode { get; set; }
    }

    /// <summary>
    /// The payment gateway asks whether an order it is about to take is ours and still open.
    /// </summary>
    public class PaymentVerifyDataInput
    {
        public string billcode { get; set; }
        public string merchant_code { get; set; }
        public string order_id { get; set; }
        public string check_sum { get; set; }
    }

    /// <summary>
    /// The payment gateway reports how an order ended; payment_status 1 is paid.
    /// </summary>
    public class PaymentGetResultInput
    {
        public string billcode { get; set; }
        public string cust_msisdn { get; set; }
        public string error_code { get; set; }
        public string merchant_code { get; set; }
        public string order_id { get; set; }
        public short? payment_status { get; set; }
        public decimal trans_amount { get; set; }
        public string vt_transaction_id { get; set; }
        public string check_sum { get; set; }
    }

    /// <summary>
    /// Answer to the gateway; error_code "00" accepts, any other code refuses.
    /// </summary>
    public class PaymentOutput
    {
        public string billcode { get; set; }
        public string error_code { get; set; }
        public string merchant_code { get; set; }
        public string order_id { get; set; }
        public decimal? trans_amount { get; set; }
        public string check_sum { get; set; }
    }
}
