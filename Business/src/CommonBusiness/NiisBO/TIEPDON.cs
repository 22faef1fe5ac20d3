/*
 * Serializes a TIEPDON by snake_case keys and identifies the DoiTuong on the wire by ma_doi_tuong,
 * while the numeric DOI_TUONG_ID stays ignored. TIEP_DON_ID is a non-nullable decimal, so a
 * missing key reads 0, and the other ids are nullable.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class TIEPDON
    {
        [JsonProperty(PropertyName = "tiep_don_id")]
        public decimal TIEP_DON_ID { get; set; }
        [JsonIgnore]
        public decimal? DOI_TUONG_ID { get; set; }
        [JsonProperty(PropertyName = "ke_hoach_tiem_id")]
        public decimal? KE_HOACH_TIEM_ID { get; set; }
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string MA_DOI_TUONG { get; set; }
        [JsonProperty(PropertyName = "ngay_gio_tiep_don")]
        public string NGAY_GIO_TIEP_DON { get; set; }
        [JsonProperty(PropertyName = "can_bo_id")]
        public decimal? CAN_BO_ID { get; set; }
    }
}
