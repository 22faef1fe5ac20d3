using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    /// <summary>
    /// One growth reference row per sex, indicator and age in months.
    /// </summary>
    public class ZScoreBO
    {
        [JsonProperty("gioi_tinh")]
        public short GIOI_TINH { get; set; }
        [JsonProperty("loai_chi_so")]
        public short LOAI_CHI_SO { get; set; }
        /// <summary>
        /// The age is a whole number of months. Every reference value, including median and l, m,
        /// s, is a decimal, so fractional values are kept.
        /// </summary>
        [JsonProperty("thang")]
        public int THANG { get; set; }
        [JsonProperty("low_1")]
        public decimal LOW_1 { get; set; }
        [JsonProperty("low_2")]
        public decimal LOW_2 { get; set; }
        [JsonProperty("low_3")]
        public decimal LOW_3 { get; set; }
        [JsonProperty("median")]
        public decimal MEDIAN { get; set; }
        [JsonProperty("high_1")]
        public decimal HIGH_1 { get; set; }
        [JsonProperty("high_2")]
        public decimal HIGH_2 { get; set; }
        [JsonProperty("high_3")]
        public decimal HIGH_3 { get; set; }
        [JsonProperty("l")]
        public decimal L { get; set; }
        [JsonProperty("m")]
        public decimal M { get; set; }
        [JsonProperty("s")]
        public decimal S { get; set; }
    }
}
