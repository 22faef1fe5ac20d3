/*
 * Carries one KienThucBO item for JSON, with JsonProperty mapping each PascalCase property to a
 * snake_case key, for example TieuDe to tieu_de. The date and the photo URL are plain strings that
 * are neither parsed nor checked here.
 */
using System.Web;
using Newtonsoft.Json;

namespace Business.CommonBusiness.API
{
    public class KienThucBO
    {
        [JsonProperty(PropertyName = "kien_thuc_id")]
        public decimal KienThucId { get; set; }

        [JsonProperty(PropertyName = "tieu_de")]
        public string TieuDe { get; set; }

        [JsonProperty(PropertyName = "noi_dung")]
        public string NoiDung { get; set; }

        [JsonProperty(PropertyName = "ngay_tao")]
        public string NgayTao { get; set; }

        [JsonProperty(PropertyName = "nguon_bai_viet")]
        public string NguonBaiViet { get; set; }

        [JsonProperty(PropertyName = "photo_url")]
        public string PhotoUrl { get; set; }

        [JsonProperty(PropertyName = "trich_doan")]
        public string TrichDoan { get; set; }
    }
}
