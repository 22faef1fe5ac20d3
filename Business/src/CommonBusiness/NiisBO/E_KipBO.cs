/*
 * In JSON an E_KipBO holds only vai_tro, ke_hoach_tiem_id and a nested canbo object. CAN_BO_ID,
 * HO_TEN, TRINH_DO, CHUC_VU and GHI_CHU are ignored flat fields, and CAN_BO_ID and CHUC_VU are
 * non-nullable, so they read 0 until set.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class E_KipBO
    {
        [JsonProperty(PropertyName = "vai_tro")]
        public int VAI_TRO { get; set; }
        [JsonProperty(PropertyName = "ke_hoach_tiem_id")]
        public int KE_HOACH_TIEM_ID { get; set; }
        [JsonProperty(PropertyName = "canbo")]
        public CanBoBO CANBO { get; set; }
        [JsonIgnore]
        public decimal CAN_BO_ID { get; set; }
        [JsonIgnore]
        public string HO_TEN { get; set; }
        [JsonIgnore]
        public int? TRINH_DO { get; set; }
        [JsonIgnore]
        public int CHUC_VU { get; set; }
        [JsonIgnore]
        public string GHI_CHU { get; set; }
    }
}
