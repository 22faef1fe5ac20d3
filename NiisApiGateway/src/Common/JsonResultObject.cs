/*
 * Response envelope serialised by Newtonsoft.Json with keys code, message and data; data is left
 * out when null.
 */
using Newtonsoft.Json;

namespace NiisApiGateway.Common
{
    public class JsonResultObject
    {
        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "data", NullValueHandling = NullValueHandling.Ignore)]
        public object Data { get; set; }
    }
}
