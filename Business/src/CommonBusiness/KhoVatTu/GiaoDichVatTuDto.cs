/*
 * Holds one item line of a transaction, mixing stored ids and quantities with display text such as
 * names, unit descriptions and formatted prices. GiaoDichId links the line to GiaoDichDto, and
 * KhoChiTietId and SoLoNhapId match fields of the same names in KhoChiTietDto.
 */
using Business.DTO;
using System;

namespace Business.CommonBusiness.KhoVatTu
{
    public class GiaoDichVatTuDto
    {
        /// <summary>
        /// Both ids are nullable, so a line that has no stored ids yet can still be carried.
        /// </summary>
        public decimal? GiaoDichVatTuId { get; set; }
        public decimal? GiaoDichId { get; set; }
        public decimal VatTuId { get; set; }
        public string SoLo { get; set; }
        public decimal SoLuong { get; set; }
        /// <summary>
        /// DonGia and its text form DonGiaStr are set separately. Nothing here keeps them
        /// consistent.
        /// </summary>
        public decimal? DonGia { get; set; }
        public string DonGiaStr { get; set; }
        public short? ChiThiDongBangId { get; set; }
        public short? ChiThiNhietDoId { get; set; }
        public DateTime? NgaySanXuat { get; set; }
        /// <summary>
        /// HanDung and HanSuDung are two separate DateTime? fields. This class does not relate
        /// them.
        /// </summary>
        public DateTime? HanDung { get; set; }
        public decimal? NguoiTao { get; set; }
        public decimal? NguoiSua { get; set; }
        public DateTime? NgayTao { get; set; }
        public DateTime? NgaySua { get; set; }
        public decimal? NhaSanXuatId { get; set; }
        public decimal? NhaCungCapId { get; set; }
        public int? NguonCungCapId { get; set; }
        public string TenVatTu { get; set; }
        public string TenNhaCungCap { get; set; }
        public string TenNhaSanXuat { get; set; }
        public string TenNguonCungCap { get; set; }
        public string SoDangKy { get; set; }
        public int? DonViTinh { get; set; }
        public string MoTaDonViTinh { get; set; }
        /// <summary>
        /// DonViTinh and DonViTinhQuyDoi are unit ids with matching description strings.
        /// SoLuongQuyDoi is a nullable int beside them, and nothing here applies it to SoLuong.
        /// </summary>
        public int? DonViTinhQuyDoi { get; set; }
        public string MoTaDonViTinhQuyDoi { get; set; }
        public int? SoLuongQuyDoi { get; set; }
        public string QuyCachDongGoi { get; set; }
        /// <summary>
        /// SoLuongGoc is held separately from SoLuong, and this class does not derive one from the
        /// other.
        /// </summary>
        public decimal SoLuongGoc { get; set; }
        public DateTime? HanSuDung { get; set; }
        public string ChiThiNhietDoSTR { get; set; }
        public string ChiThiDongBangSTR { get; set; }
        public short TCMR { get; set; }
        /// <summary>
        /// SoLuongTonLucGiaoDich and SoLuongTon are two separate decimals. The same pair appears as
        /// nullable values in KiemTraTonKhoLechVoiTheKho, keyed by KHO_CHI_TIET_ID.
        /// </summary>
        public decimal SoLuongTonLucGiaoDich { get; set; }
        public decimal SoLuongTon { get; set; }
        public string NhaSanXuat { get; set; }
        public decimal KhoChiTietId { get; set; }
        public short LoaiVatTuId { get; set; }
        public short TinhTrangSuDung { get; set; }
        public string ThanhTienStr { get; set; }
        public decimal? SoLoNhapId { get; set; }
    }
}
