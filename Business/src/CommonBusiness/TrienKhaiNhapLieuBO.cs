/*
 * Inherits from OrderedDto and adds a long place id, a name and two int counts.
 */
using Business.DTO;

namespace Business.CommonBusiness
{
    public class TrienKhaiNhapLieuBO : OrderedDto
    {
        public long DiaPhuongId { get; set; }
        public string TenDiaPhuong { get; set; }
        public int SoXaTaoDoiTuong { get; set; }
        public int SoXaCoDoiTuongQuanLy { get; set; }
    }
}
