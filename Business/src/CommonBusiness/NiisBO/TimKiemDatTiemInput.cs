/*
 * Search and paging input bound from snake_case JSON keys, with tu_ngay and toi_ngay kept as
 * unparsed strings. trang_thai is an int array, so the JSON must supply an array of codes. A
 * missing key leaves TrangThai null rather than empty, and the paging ints default to 0.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class TimKiemDatTiemInput
    {
        [JsonProperty(PropertyName = "tu_ngay")]
        public string TuNgay { get; set; }
        [JsonProperty(PropertyName = "toi_ngay")]
        public string ToiNgay { get; set; }
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string MaDoiTuong { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string SoDienThoai { get; set; }
        [JsonProperty(PropertyName = "trang_thai")]
        public int[] TrangThai { get; set; }

        [JsonProperty(PropertyName = "page_size")]
        public int PageSize { get; set; }

        [JsonProperty(PropertyName = "page_number")]
        public int PageNumber { get; set; }
    }
}
