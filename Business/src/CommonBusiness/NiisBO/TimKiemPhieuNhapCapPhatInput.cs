/*
 * Search filter with a string ma_phieu and string date bounds tu_ngay and toi_ngay. Its paging
 * ints default to 0 when their JSON key is missing.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class TimKiemPhieuNhapCapPhatInput
    {
        [JsonProperty("ma_phieu")]
        public string MaPhieu { get; set; }
        [JsonProperty("tu_ngay")]
        public string TuNgay { get; set; }
        [JsonProperty("toi_ngay")]
        public string ToiNgay { get; set; }
        [JsonProperty("page_size")]
        public int PageSize { get; set; }
        [JsonProperty("page_number")]
        public int PageNumber { get; set; }
    }
}
