/*
 * Search input whose JsonProperty attributes bind each property to a snake_case key; the int
 * fields stay 0 when their key is absent.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.DanhMuc
{
    public class TimKiemCoSoTiemChungInput
    {
        [JsonProperty("tu_khoa")]
        public string TuKhoa { get; set; }
        [JsonProperty("loai_co_so")]
        public int LoaiCoSo { get; set; }
        [JsonProperty("page_size")]
        public int PageSize { get; set; }
        [JsonProperty("page_number")]
        public int PageNumber { get; set; }

    }
}
