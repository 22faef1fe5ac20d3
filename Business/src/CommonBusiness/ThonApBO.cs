/*
 * Maps lowercase snake_case JSON keys onto uppercase properties. XA_ID is nullable, so a missing
 * or null key leaves it null.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class ThonApBO
    {
        [JsonProperty("thon_ap_id")]
        public int THON_AP_ID { get; set; }

        [JsonProperty("ten_thon_ap")]
        public string TEN_THON_AP { get; set; }

        [JsonProperty("xa_id")]
        public int? XA_ID { get; set; }
    }
}
