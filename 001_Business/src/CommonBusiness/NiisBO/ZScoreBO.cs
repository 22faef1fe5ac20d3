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
        /// Every reference value, including median and l, m, s, is an int, so fractional values
        /// cannot be stored here.
        /// </summary>
        [JsonProperty("thang")]
        public int THANG { get; set; }
        [JsonProperty("low_1")]
        public int LOW_1 { get; set; }
        [JsonProperty("low_2")]
        public int LOW_2 { get; set; }
        [JsonProperty("low_3")]
        public int LOW_3 { get; set; }
        [JsonProperty("median")]
        public int MEDIAN { get; set; }
        [JsonProperty("high_1")]
        public int HIGH_1 { get; set; }
        [JsonProperty("high_2")]
        public int HIGH_2 { get; set; }
        [JsonProperty("high_3")]
        public int HIGH_3 { get; set; }
        [JsonProperty("l")]
        public int L { get; set; }
        [JsonProperty("m")]
        public int M { get; set; }
        [JsonProperty("s")]
        public int S { get; set; }
    }
}
