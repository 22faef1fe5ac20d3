/*
 * Only THUC_HIEN_TIEM_ID reaches JSON, under the key thuc_hien_tiem_id. The other five properties
 * carry JsonIgnore, so Newtonsoft neither writes nor reads them, and they are set only in code.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class ThucHienTiemBO
    {
        [JsonIgnore]
        public decimal? DOI_TUONG_ID { get; set; }
        [JsonProperty(PropertyName = "thuc_hien_tiem_id")]
        public decimal? THUC_HIEN_TIEM_ID { get; set; }
        [JsonIgnore]
        public decimal? KE_HOACH_TIEM_ID { get; set; }
        [JsonIgnore]
        public decimal? SO_MUI_DA_TIEM { get; set; }
        [JsonIgnore]
        public decimal? SO_MUI_DA_CAP_NHAT_TRANG_THAI { get; set; }
        [JsonIgnore]
        public decimal? HOAN_THANH_TIEM { get; set; }
    }
}
