/*
 * Four Newtonsoft.Json shapes: two input classes with the same eight string properties and two
 * output classes with a single return_tag string. Each JsonProperty name equals its C# property
 * name, so serialized keys match member names exactly. "Params" is the only capitalized key. The
 * classes share no base type, so one cannot be passed where another is expected.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class SmSVasVerifyDataInput
    {
        [JsonProperty(PropertyName = "username")]
        public string username { get; set; }
        [JsonProperty(PropertyName = "password")]
        public string password { get; set; }
        [JsonProperty(PropertyName = "serviceid")]
        public string serviceid { get; set; }
        [JsonProperty(PropertyName = "msisdn")]
        public string msisdn { get; set; }
        /// <summary>
        /// This attribute fixes the key as "Params" with a capital P. All other keys in these
        /// classes are lower-case.
        /// </summary>
        [JsonProperty(PropertyName = "Params")]
        public string Params { get; set; }
        [JsonProperty(PropertyName = "mode")]
        public string mode { get; set; }
        /// <summary>
        /// amount is a string, not a number, so it serializes as quoted text and gets no numeric
        /// checking here.
        /// </summary>
        [JsonProperty(PropertyName = "amount")]
        public string amount { get; set; }
        [JsonProperty(PropertyName = "command")]
        public string command { get; set; }
    }

    public class SmSVasVerifyDataOutput
    {
        [JsonProperty(PropertyName = "return_tag")]
        public string return_tag { get; set; }
    }

    /// <summary>
    /// Has the same members and keys as SmSVasVerifyDataInput but is a separate type, so editing
    /// one leaves the other unchanged.
    /// </summary>
    public class SmSVasGetResultInput
    {
        [JsonProperty(PropertyName = "username")]
        public string username { get; set; }
        [JsonProperty(PropertyName = "password")]
        public string password { get; set; }
        [JsonProperty(PropertyName = "serviceid")]
        public string serviceid { get; set; }
        [JsonProperty(PropertyName = "msisdn")]
        public string msisdn { get; set; }
        [JsonProperty(PropertyName = "Params")]
        public string Params { get; set; }
        [JsonProperty(PropertyName = "mode")]
        public string mode { get; set; }
        [JsonProperty(PropertyName = "amount")]
        public string amount { get; set; }
        [JsonProperty(PropertyName = "command")]
        public string command { get; set; }
    }

    public class SmSVasGetResultOutput
    {
        [JsonProperty(PropertyName = "return_tag")]
        public string return_tag { get; set; }
    }
}
