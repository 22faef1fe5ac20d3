/*
 * Holds one flat record that Newtonsoft.Json maps between upper-case properties and lower-case
 * snake_case keys.
 */
using Newtonsoft.Json;
using System.Web;

namespace NiisApiGateway.Models
{
    public class CoSoModel
    {
        /// <summary>
        /// CO_SO_ID is a plain int, so a missing key yields 0, whereas the nullable TINH_ID,
        /// HUYEN_ID, XA_ID, LOAI_CO_SO and CAP_CO_SO stay null and need a null check before use.
        /// </summary>
        [JsonProperty(PropertyName = "co_so_id")]
        public int CO_SO_ID { get; set; }

        [JsonProperty(PropertyName = "ten_co_so")]
        public string TEN_CO_SO { get; set; }

        [JsonProperty(PropertyName = "tinh_id")]
        public int? TINH_ID { get; set; }

        [JsonProperty(PropertyName = "ten_tinh")]
        public string TEN_TINH { get; set; }

        [JsonProperty(PropertyName = "huyen_id")]
        public int? HUYEN_ID { get; set; }

        [JsonProperty(PropertyName = "ten_huyen")]
        public string TEN_HUYEN { get; set; }

        [JsonProperty(PropertyName = "xa_id")]
        public int? XA_ID { get; set; }

        [JsonProperty(PropertyName = "ten_xa")]
        public string TEN_XA { get; set; }

        [JsonProperty(PropertyName = "loai_co_so")]
        public short? LOAI_CO_SO { get; set; }

        [JsonProperty(PropertyName = "cap_co_so")]
        public short? CAP_CO_SO { get; set; }

        [JsonProperty(PropertyName = "dia_chi")]
        public string DIA_CHI { get; set; }
    }
}
