/*
 * Paging only: page_number and page_size bind to ints, and each is 0 when absent.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class TimKiemThongBaoInput
    {
        [JsonProperty("page_number")]
        public int PageNumber { get; set; }
        [JsonProperty("page_size")]
        public int PageSize { get; set; }
    }
}
