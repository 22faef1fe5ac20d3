/*
 * Carries one HUYEN record. The JsonProperty attributes make Newtonsoft.Json read and write the
 * three properties under lower-case names such as huyen_id.
 */
namespace Business.CommonBusiness
{
    using Newtonsoft.Json;

    public class HuyenBO
    {
        [JsonProperty(PropertyName = "huyen_id")]
        public int HUYEN_ID { get; set; }
        [JsonProperty(PropertyName = "tinh_id")]
        public int TINH_ID { get; set; }
        [JsonProperty(PropertyName = "ten_huyen")]
        public string TEN_HUYEN { get; set; }
    }
}
