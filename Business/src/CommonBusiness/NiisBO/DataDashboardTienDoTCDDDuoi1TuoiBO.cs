/*
 * Declares the same four JSON-mapped properties as DataDashboardBieuDoTCDDBO. The dates and
 * dia_ban_id stay strings, so no parsing or range check happens here.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class DataDashboardTienDoTCDDDuoi1TuoiBO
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
