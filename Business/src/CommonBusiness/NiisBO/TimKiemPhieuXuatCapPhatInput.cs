/*
 * Same fields as TimKiemPhieuNhapCapPhatInput plus trang_thai. trang_thai is a nullable int, so
 * leaving its key out gives null instead of 0.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class TimKiemPhieuXuatCapPhatInput
    {
        [JsonProperty("ma_phieu")]
        public string MaPhieu { get; set; }
        [JsonProperty("tu_ngay")]
        public string TuNgay { get; set; }
        [JsonProperty("toi_ngay")]
        public string ToiNgay { get; set; }
        [JsonProperty("trang_thai")]
        public int? TrangThai { get; set; }
        [JsonProperty("page_size")]
        public int PageSize { get; set; }
        [JsonProperty("page_number")]
        public int PageNumber { get; set; }
    }
}
