/*
 * Carries one subject's dose for either id below. Both ids are nullable, while dose order and
 * status are ints that default to 0 when their keys are absent.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class KiemTraMuiTiemBO
    {
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string MaDoiTuong { get; set; }

        [JsonProperty(PropertyName = "khang_nguyen_id")]
        public int? KhangNguyenId { get; set; }

        [JsonProperty(PropertyName = "vacxin_id")]
        public int? VacxinId { get; set; }

        [JsonProperty(PropertyName = "thu_tu_mui_tiem")]
        public int ThuTuMuiTiem { get; set; }

        [JsonProperty(PropertyName = "trang_thai_mui_tiem")]
        public int TrangThaiMuiTiem { get; set; }

    }
}
