namespace Business.CommonBusiness.BaoCaoKinhDoanh
{
    /// <summary>
    /// Dashboard totals, where counts are long and revenue and profit are decimal. Each figure
    /// comes as a yearly or system-wide total and a current-month total, and any figure not filled
    /// reads as 0.
    /// </summary>
    public class SoLieuTongQuanKinhDoanhBO
    {
        /// <summary>
        /// Tổng số thuê bao hệ thống
        /// </summary>
        public long TongThueBaoHeThong { get; set; }
        /// <summary>
        /// Thuê bao tháng hiện tại
        /// </summary>
        public long TongThueBaoThangHienTai { get; set; }
        /// <summary>
        /// Tổng số dịch vụ năm hiện tại
        /// </summary>
        public long TongDichVuNamHienTai { get; set; }
        /// <summary>
        /// Tổng số dịch vụ tháng hiện tại
        /// </summary>
        public long TongDichVuThangHienTai { get; set; }
        /// <summary>
        /// Tổng doanh thu Năm hiện tại
        /// </summary>
        public decimal TongDoanhThuNamHienTai { get; set; }
        /// <summary>
        /// Tổng doanh thu tháng hiện tại
        /// </summary>
        public decimal TongDoanhThuThangHienTai { get; set; }
        /// <summary>
        /// Lợi nhuận Năm hiện tại
        /// </summary>
        public decimal LoiNhuanNamHienTai { get; set; }
        /// <summary>
        /// Lợi nhuận tháng hiện tại
        /// </summary>
        public decimal LoiNhuanThangHienTai { get; set; }
    }
}
