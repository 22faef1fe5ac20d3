/*
 * Has the four properties of DataDashboardBieuDoTCDDBO plus khang_nguyen_id. Both int fields are
 * non-nullable, so omitting either from the JSON yields 0, while dia_ban_id is a string.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class DataDashboardBieuDoTCKhangNguyenBO
    {
        [JsonProperty(PropertyName = "tu_ngay")]
        public string tuNgay { get; set; }
        [JsonProperty(PropertyName = "den_ngay")]
        public string denNgay { get; set; }
        [JsonProperty(PropertyName = "khang_nguyen_id")]
        public int khangNguyenId { get; set; }
        [JsonProperty(PropertyName = "cap")]
        public int cap { get; set; }
        [JsonProperty(PropertyName = "dia_ban_id")]
        public string diaBanID { get; set; }
    }
}
