/*
 * Search filter bound from snake_case JSON keys. The nullable filters stay null when their key is
 * absent, while page_size and page_number are plain ints that default to 0.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class TimKiemDoiTuongInputDto
    {
        [JsonProperty("tu_khoa")]
        public string TuKhoa { get; set; }
        [JsonProperty("loai_dia_chi")]
        public int? LoaiDiaChi { get; set; }
        [JsonProperty("vung_mien_id")]
        public int? VungMienId { get; set; }
        [JsonProperty("tinh_id")]
        public int? TinhId { get; set; }
        [JsonProperty("huyen_id")]
        public int? HuyenId { get; set; }
        [JsonProperty("xa_id")]
        public int? XaId { get; set; }
        [JsonProperty("thon_ap_id")]
        public int? ThonApId { get; set; }
        [JsonProperty("gioi_tinh")]
        public short? GioiTinh { get; set; }
        /// <summary>
        /// NgaySinhTuNgay and NgaySinhToiNgay are strings, so this class does not check their
        /// format or their order.
        /// </summary>
        [JsonProperty("ngay_sinh_tu_ngay")]
        public string NgaySinhTuNgay { get; set; }
        [JsonProperty("ngay_sinh_toi_ngay")]
        public string NgaySinhToiNgay { get; set; }
        [JsonProperty("don_vi_tao")]
        public short? DonViTao { get; set; }
        [JsonProperty("dan_toc_id")]
        public short? DanTocId { get; set; }
        /// <summary>
        /// PageSize and PageNumber have no range checks here, so 0 or negative values pass through
        /// unchanged.
        /// </summary>
        [JsonProperty("page_size")]
        public int PageSize { get; set; }
        [JsonProperty("page_number")]
        public int PageNumber { get; set; }
        [JsonProperty("ngung_theo_doi")]
        public short? NgungTheoDoi { get; set; }
    }
}
