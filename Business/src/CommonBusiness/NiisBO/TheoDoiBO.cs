/*
 * Nests a PhanUngSauTiemBO under the phan_ung_sau_tiem key. CAN_BO_ID is nullable, so leaving it
 * out of the JSON gives null rather than 0.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class TheoDoiBO
    {
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string MA_DOI_TUONG { get; set; }
        [JsonProperty(PropertyName = "phan_ung_sau_tiem")]
        public PhanUngSauTiemBO PHAN_UNG_SAU_TIEM { get; set; }
        [JsonProperty(PropertyName = "can_bo_id")]
        public decimal? CAN_BO_ID { get; set; }
    }
}
