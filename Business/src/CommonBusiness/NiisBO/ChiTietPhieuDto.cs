/*
 * Holds one detail line as a flat set of public properties with no attributes or logic, so a
 * serializer with default naming uses the snake_case property names as they are. Nothing here
 * computes or checks a value.
 */
namespace Business.CommonBusiness.NiisBO
{
    public class ChiTietPhieuDto
    {
        public long chi_tiet_phieu_id { get; set; }
        public long kho_chi_tiet_id { get; set; }
        public long vat_tu_id { get; set; }
        public string ten_vat_tu { get; set; }
        public string so_lo { get; set; }
        /// <summary>
        /// Only don_gia among the decimals is nullable, so a missing so_luong or so_luong_quy_doi
        /// reads as 0 rather than null.
        /// </summary>
        public decimal? don_gia { get; set; }
        public decimal so_luong { get; set; }
        public long don_vi_tinh_id { get; set; }
        public string ten_don_vi_tinh { get; set; }
        public long don_vi_tinh_quy_doi_id { get; set; }
        public string ten_don_vi_tinh_quy_doi { get; set; }
        public decimal so_luong_quy_doi { get; set; }
        public string quy_cach_dong_goi { get; set; }
        public int? nha_san_xuat_id { get; set; }
        public string ten_nha_san_xuat { get; set; }
        public string ten_nguon_cung_cap { get; set; }
        public string ngay_san_xuat { get; set; }
        public string han_dung { get; set; }
        public int? chi_thi_nhiet_do_id { get; set; }
        public string ten_chi_thi_nhiet_do { get; set; }
        public int? chi_thi_dong_bang_id { get; set; }
        public string ten_chi_thi_dong_bang { get; set; }
        public int tinh_trang_han_su_dung { get; set; }

    }
}
