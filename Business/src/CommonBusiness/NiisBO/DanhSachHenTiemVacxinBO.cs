/*
 * Maps one vaccine entry's uppercase properties to snake_case JSON names. The id is a non-nullable
 * long, so an unset value serializes as 0.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class DanhSachHenTiemVacxinBO
    {
        [JsonProperty("danh_sach_vacxin_tiem_id")]
        public long DANH_SACH_VACXIN_TIEM_ID { get; set; }

        [JsonProperty("vacxin_id")]
        public int? VACXIN_ID { get; set; }

        [JsonProperty("ten_vacxin")]
        public string TEN_VACXIN { get; set; }

        [JsonProperty("thu_tu_mui_tiem")]
        public short? THU_TU_MUI_TIEM { get; set; }
    }
}
