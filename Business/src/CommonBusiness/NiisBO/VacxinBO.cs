/*
 * Maps upper-case properties to snake_case JSON keys. TCMR is the only nullable number, so it
 * alone can come through as null, while VACXIN_ID defaults to 0.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class VacxinBO
    {
        [JsonProperty(PropertyName = "vacxin_id")]
        public int VACXIN_ID { get; set; }
        [JsonProperty(PropertyName = "ten_vacxin")]
        public string TEN_VACXIN { get; set; }
        [JsonProperty(PropertyName = "khang_nguyen")]
        public string KHANG_NGUYEN { get; set; }
        [JsonProperty(PropertyName = "tcmr")]
        public int? TCMR { get; set; }
        [JsonProperty(PropertyName = "ten_khong_dau")]
        public string TEN_KHONG_DAU { get; set; }
    }
}
