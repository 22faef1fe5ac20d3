/*
 * Binds the JSON keys xa_id, huyen_id and ten_xa to two non-nullable int ids and one name.
 */
namespace Business.CommonBusiness
{
    using Newtonsoft.Json;
    using System.Data.SqlClient;

    public class XaBO
    {
        [JsonProperty("xa_id")]
        public int XA_ID { get; set; }

        [JsonProperty("huyen_id")]
        public int HUYEN_ID { get; set; }

        [JsonProperty("ten_xa")]
        public string TEN_XA { get; set; }
    }
}
