/*
 * Paging ints are required and default to zero. Every other filter is a nullable int or a string,
 * so each can be left unset.
 */
namespace Business.CommonBusiness.DichVuVAS
{
    public class GetMauTinNhanInput
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int? LoaiCoSo { get; set; }
        public int? TinhId { get; set; }
        public int? HuyenId { get; set; }
        public int? XaId { get; set; }
        public string TenCoSo { get; set; }
        public int? LoaiTinNhan { get; set; }
    }
}
