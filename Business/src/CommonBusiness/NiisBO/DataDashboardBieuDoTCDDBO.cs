/*
 * Binds dashboard request JSON to camelCase properties. tu_ngay and den_ngay stay strings, and an
 * absent cap reads as 0 because it is a non-nullable int.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class DataDashboardBieuDoTCDDBO
    {
        [JsonProperty(PropertyName = "tu_ngay")]
        public string tuNgay { get; set; }
        [JsonProperty(PropertyName = "den_ngay")]
        public string denNgay { get; set; }
        [JsonProperty(PropertyName = "cap")]
        public int cap { get; set; }
        [JsonProperty(PropertyName = "dia_ban_id")]
        public string diaBanID { get; set; }
    }
}
