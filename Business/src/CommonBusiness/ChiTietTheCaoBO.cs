/*
 * Declares two unrelated data holders: a flat row of strings plus a decimal amount, and a
 * three-field record renamed to lower-case keys by Newtonsoft.Json.
 */
namespace Business.CommonBusiness
{
    public class ChiTietTheCaoBO
    {
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public string ACC_XA_PHUONG { get; set; }
        public string TAI_KHOAN_BCC_CTV { get; set; }
        public string MA_SERRIAL { get; set; }
        public decimal GIA_TRI { get; set; }
        /// <summary>
        /// NGAY_NAP is a string, so the class stores whatever date text it is given and does no
        /// formatting of its own.
        /// </summary>
        public string NGAY_NAP { get; set; }
    }

    public class TinhBO
    {
        /// <summary>
        /// Serialized output uses the key "tinh_id" rather than the C# property name; the other two
        /// properties follow the same pattern.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "tinh_id")]
        public int TINH_ID { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "vung_mien")]
        public int VUNG_MIEN { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "ten_tinh")]
        public string TEN_TINH { get; set; }
    }
}
