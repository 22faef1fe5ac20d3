/*
 * Pairs a text label with a typed value, so callers pick the JSON type of "value" through T.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class ChiSoBaoCao<T>
    {
        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "value")]
        public T Value { get; set; }
    }
}
