/*
 * Holds the inputs and rows of two agent-service reports. One is a summary of proactive messages
 * per place, facility and agent. The other is the software consumption report, which comes with
 * its filter.
 */
namespace Business.CommonBusiness.DichVuTCDV
{
    /// <summary>
    /// Proactive messages summed per place, facility and agent.
    /// </summary>
    public class GetTcdvBcTinNhanChuDongTongQuanOutput
    {
        public int RowNo { get; set; }
        public string TenTinh { get; set; }
        /// <summary>
        /// The place ids are nullable, while CoSoId and DaiLyId are not, so a row without a
        /// facility or agent reads 0 in those two rather than null.
        /// </summary>
        public decimal? TinhId { get; set; }
        public string TenHuyen { get; set; }
        public decimal? HuyenId { get; set; }
        public string TenXa { get; set; }
        public decimal? XaId { get; set; }
        public string TenCoSo { get; set; }
        public decimal CoSoId { get; set; }
        public decimal DaiLyId { get; set; }
        public string MaCongTacVien { get; set; }
        /// <summary>
        /// Both totals are nullable, so a sum over rows must skip or zero a null itself.
        /// </summary>
        public decimal? SoTinNhan { get; set; }
        public decimal? SoTien { get; set; }
    }
    /// <summary>
    /// Filters of the software consumption report; a null or empty filter is not applied.
    /// </summary>
    public class TcdvBaoCaoTieuDungDichVuPhanMemTimKiemInput
    {
        public int? TinhId { get; set; }
        public int? HuyenId { get; set; }
        public int? XaId { get; set; }
        /// <summary>
        /// Both ends of the range arrive as text, so no date parsing or checking happens in this
        /// class.
        /// </summary>
        public string TuNgay { get; set; }
        public string ToiNgay { get; set; }
        /// <summary>
        /// A null array and a zero-length one both count as no service filter.
        /// </summary>
        public decimal[] DichVuIds { get; set; }
    }
    /// <summary>
    /// One software-service purchase of the consumption report.
    /// </summary>
    public class TcdvBaoCaoTieuDungPhanMemBO
    {
        public string TenTinh { get; set; }
        public string TenHuyen { get; set; }
        public string TenXa { get; set; }
        public string TenCoSo { get; set; }
        public string TenDangNhap { get; set; }
        public string MaCongTacVien { get; set; }
        public string NgayDangKy { get; set; }
        public string MaDichVu { get; set; }
        public string TenDichVu { get; set; }
        public decimal? PhiDichVu { get; set; }
        public decimal? SoLuong { get; set; }
        /// <summary>
        /// All three amounts are nullable, so totals over several purchases must handle null rather
        /// than assume 0.
        /// </summary>
        public decimal? ThanhTien { get; set; }
        public string HinhThuc { get; set; }
    }
}
