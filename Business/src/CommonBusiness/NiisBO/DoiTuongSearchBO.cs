/*
 * Collects search filters and paging for DoiTuong lookups without JSON attributes, so a serializer
 * using default naming sees the PascalCase names. The filters are nullable values or strings, with
 * the birth-date range held as two unparsed strings. PageSize and PageNumber are plain ints that
 * default to 0.
 */
namespace Business.CommonBusiness.NiisBO
{
    public class DoiTuongSearchBO
    {
        public string Keyword { get; set; }
        public int? LoaiDiaChi { get; set; }
        public int? VungMienId { get; set; }
        public int? TinhId { get; set; }
        public int? HuyenId { get; set; }
        public int? XaId { get; set; }
        public int? ThonApId { get; set; }
        public short? GioiTinh { get; set; }
        public string NgaySinhTuNgay { get; set; }
        public string NgaySinhToiNgay { get; set; }
        public short? DonViTao { get; set; }
        public short? DanTocId { get; set; }
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
        public short? NgungTheoDoi { get; set; }
    }
}
