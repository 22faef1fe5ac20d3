/*
 * Has the same fields as TimKiemPhieuNhapCapPhatInput but is a separate type. Its dates are
 * strings, and its page fields are ints that default to 0.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class TimKiemPhieuXuatSuDungInput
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
