namespace Business.CommonBusiness.NiisBO
{
    /// <summary>
    /// Booking update; date and time arrive as separate strings whose format this class does not
    /// fix.
    /// </summary>
    public class CapNhatLichDatTiemInput
    {
        public decimal lich_dat_tiem_id { get; set; }

        /// <summary>
        ///     Số điện thoại khách hàng
        /// </summary>
        public string so_dien_thoai { get; set; }

        /// <summary>
        ///     Email khách hàng đăng kí
        /// </summary>
        public string email { get; set; }

        /// <summary>
        ///     Ngày đặt tiêm
        /// </summary>
        public string ngay_dat_tiem { get; set; }

        /// <summary>
        ///     Giờ đặt tiêm
        /// </summary>
        public string thoi_gian_dat_tiem { get; set; }
    }
}
