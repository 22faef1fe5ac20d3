/*
 * Four lower-case JSON keys that differ from their upper-case property names, with CAN_BO_TIEP_DON
 * mapping to can_bo_tiep_don_id. The three ids are non-nullable decimal and are 0 when absent.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.API
{
    public class TiepDonBO
    {
        [JsonProperty("ngay_tiep_don")]
        public string NGAY_TIEP_DON { get; set; }
        [JsonProperty("can_bo_tiep_don_id")]
        public decimal CAN_BO_TIEP_DON { get; set; }
        [JsonProperty("hssk_id")]
        public decimal HSSK_ID { get; set; }
        [JsonProperty("ke_hoach_tiem_id")]
        public decimal KE_HOACH_TIEM_ID { get; set; }

    }
}
