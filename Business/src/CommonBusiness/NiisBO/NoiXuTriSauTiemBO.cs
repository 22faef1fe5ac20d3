/*
 * Maps one place-of-treatment entry. The id is a non-nullable short, defaulting to 0 when its key
 * is absent.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class NoiXuTriSauTiemBO
    {
        [JsonProperty(PropertyName = "noi_xu_tri_id")]
        public short NOI_XU_TRI_ID { get; set; }

        [JsonProperty(PropertyName = "ten_noi_xu_tri")]
        public string TEN_NOI_XU_TRI { get; set; }

        [JsonProperty(PropertyName = "cach_xu_tri")]
        public string CACH_XU_TRI { get; set; }
    }
}
