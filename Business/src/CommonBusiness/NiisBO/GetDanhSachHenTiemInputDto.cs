/*
 * Request body for a paged, sorted list query, bound from snake_case JSON keys. Only
 * ke_hoach_tiem_id is nullable. ngay_tiem, buoi_tiem, trang_thai_tiem and both paging fields are
 * ints that become 0 when absent, and ngay_tiem is a number rather than a date string.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class GetDanhSachHenTiemInputDto
    {
        [JsonProperty("ke_hoach_tiem_id")]
        public long? KeHoachTiemId { get; set; }


        [JsonProperty("ngay_tiem")]
        public int NgayTiem { get; set; }


        [JsonProperty("buoi_tiem")]
        public int BuoiTiem { get; set; }


        [JsonProperty("trang_thai_tiem")]
        public int TrangThaiTiem { get; set; }


        [JsonProperty("tu_khoa")]
        public string TuKhoa { get; set; }


        [JsonProperty("sort_key")]
        public string SortKey { get; set; }


        [JsonProperty("sort_value")]
        public string SortValue { get; set; }

        [JsonProperty("page_size")]
        public int PageSize { get; set; }

        [JsonProperty("page_number")]
        public int PageNumber { get; set; }
    }
}
