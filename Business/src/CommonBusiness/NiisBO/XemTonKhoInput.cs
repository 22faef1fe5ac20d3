/*
 * Filter input in which every numeric filter is a nullable int, so an omitted key means null. The
 * name filter and both sort fields are strings, and paging uses plain ints.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class XemTonKhoInput
    {
        [JsonProperty("nguon_cung_cap")]
        public int? NguonCungCap { get; set; }
        [JsonProperty("loai_vat_tu")]
        public int? LoaiVatTu { get; set; }
        [JsonProperty("tcmr")]
        public int? Tcmr { get; set; }
        [JsonProperty("hinh_thuc_loc")]
        public int? HinhThucLoc { get; set; }
        [JsonProperty("so_luong")]
        public int? SoLuong { get; set; }
        [JsonProperty("han_dung")]
        public int? HanDung { get; set; }
        [JsonProperty("ten_vat_tu")]
        public string TenVatTu { get; set; }
        /// <summary>
        /// SortKey and SortValue are free strings with no list of allowed values here, so this
        /// class does not check them.
        /// </summary>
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
