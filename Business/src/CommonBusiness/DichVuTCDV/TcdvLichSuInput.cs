namespace Business.CommonBusiness.DichVuTCDV
{
    /// <summary>
    /// Paged search of top-up history; dates are dd/mm/yyyy text, an empty text or a zero id is
    /// not applied. TrangThai 1 keeps paid rows, 2 unpaid ones.
    /// </summary>
    public class GetTcdvLichSuNapTienInput
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string MaTheCao { get; set; }
        public string SoSeri { get; set; }
        public string SoDienThoai { get; set; }
        public string BillCode { get; set; }
        public string NgayNapTuNgay { get; set; }
        public string NgayNapToiNgay { get; set; }
        public int? TinhId { get; set; }
        public int? HuyenId { get; set; }
        public int? XaId { get; set; }
        public int? TrangThai { get; set; }
    }
    /// <summary>
    /// Paged search of the wallet top-up records synced to BCCS; dates are dd/mm/yyyy text.
    /// </summary>
    public class GetTcdvLichSuDongBoVTPAYLenBCCSInput
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string TenKhachHang { get; set; }
        public string TenNguoiTao { get; set; }
        public string Transcode { get; set; }
        public string SoDienThoai { get; set; }
        public string NgayTaoTuNgay { get; set; }
        public string NgayTaoToiNgay { get; set; }
    }
    /// <summary>
    /// Body posted to the TCDV server's payment/naptien_vtpay; no caller in this program fills it.
    /// </summary>
    public class NapTienVTPayInput
    {
    }
}
