namespace Business.CommonBusiness.BaoCaoKinhDoanh
{
    /// <summary>
    /// Display row in which every field is a preformatted string. THOI_GIAN_DANG_KY compares as
    /// text, not as a date.
    /// </summary>
    public class LichSuDangKyHienThiBO
    {
        /// <summary>
        /// Số điện thoại
        /// </summary>
        public string SO_DIEN_THOAI { get; set; }
        /// <summary>
        /// Tên dịch vụ
        /// </summary>
        public string TEN_DICH_VU { get; set; }
        /// <summary>
        /// Thời gian bắt đầu sử dụng
        /// </summary>
        public string THOI_GIAN_DANG_KY { get; set; }
        /// <summary>
        /// Tên đại lý
        /// </summary>
        public string TEN_DAI_LY { get; set; }
        /// <summary>
        /// Nội dung
        /// </summary>
        public string NOI_DUNG { get; set; }
    }
}
