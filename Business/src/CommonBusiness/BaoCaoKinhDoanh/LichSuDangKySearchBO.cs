/*
 * Carries filter strings and two paging ints. TuNgay and ToiNgay are unformatted strings, and an
 * unset page number or size reads zero.
 */
namespace Business.CommonBusiness.BaoCaoKinhDoanh
{
    public class LichSuDangKySearchBO
    {
        public string MaDichVu { get; set; }
        public string TuNgay { get; set; }
        public string ToiNgay { get; set; }
        public string SoDienThoai { get; set; }
        public string MaDaiLy { get; set; }
        public int PAGE_NUMBER { get; set; }
        public int PAGE_SIZE { get; set; }
    }
}
