/*
 * Flat output row with snake_case property names and no serializer attributes. Ids and quantities
 * are numeric, while dates such as han_dung and ngay_san_xuat are strings.
 */
namespace Business.CommonBusiness.NiisBO
{
    public class XemTonKhoOutput
    {
        public long kho_chi_tiet_id { get; set; }
        public long vat_tu_id { get; set; }
        public string ten_vat_tu { get; set; }
        public int vacxin_id { get; set; }
        public string ten_vacxin { get; set; }
        public string so_lo { get; set; }
        public decimal? don_gia { get; set; }
        public decimal so_luong { get; set; }
        /// <summary>
        /// There are two unit pairs, don_vi_tinh and don_vi_tinh_quy_doi, each with an id and a
        /// name. so_luong_quy_doi sits beside so_luong, but nothing here computes one from the
        /// other.
        /// </summary>
        public long don_vi_tinh_id { get; set; }
        public string ten_don_vi_tinh { get; set; }
        public long don_vi_tinh_quy_doi_id { get; set; }
        public string ten_don_vi_tinh_quy_doi { get; set; }
        public decimal so_luong_quy_doi { get; set; }
        public string quy_cach_dong_goi { get; set; }
        public string ten_nha_san_xuat { get; set; }
        public string ten_nguon_cung_cap { get; set; }
        public string han_dung { get; set; }
        public int tinh_trang_han_su_dung { get; set; }
        public int? nha_san_xuat_id { get; set; }
        public string ngay_san_xuat { get; set; }
        public int? chi_thi_nhiet_do_id { get; set; }
        public string ten_chi_thi_nhiet_do { get; set; }
        public int? chi_thi_dong_bang_id { get; set; }
        public string ten_chi_thi_dong_bang { get; set; }
    }
}
