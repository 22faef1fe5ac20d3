/*
 * Maps an id and name pair. VACXIN_ID is JSON-ignored, so it never appears in the nested
 * khang_nguyen list of LichSuTiemVacxinBO.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class KhangNguyenBO
    {
        [JsonProperty(PropertyName = "khang_nguyen_id")]
        public int KHANG_NGUYEN_ID { get; set; }

        [JsonProperty(PropertyName = "ten_khang_nguyen")]
        public string TEN_KHANG_NGUYEN { get; set; }

        [JsonIgnore]
        public int? VACXIN_ID { get; set; }
    }
}
