/*
 * Maps the uppercase properties to snake_case JSON names through JsonProperty. DAN_TOC_ID is
 * nullable, so an absent id stays null rather than 0.
 */
using AutoMapper;
using Dapper;
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class DanTocBO
    {
        [JsonProperty(PropertyName = "dan_toc_id")]
        public int? DAN_TOC_ID { get; set; }
        [JsonProperty(PropertyName = "ten_dan_toc")]
        public string TEN_DAN_TOC { get; set; }
        [JsonProperty(PropertyName = "ten_goi_khac")]
        public string TEN_GOI_KHAC { get; set; }
    }
}
