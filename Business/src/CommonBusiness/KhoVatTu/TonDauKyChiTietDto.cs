/*
 * Holds one opening-balance line. It links to TonDauKyDto through TonDauKyId and to storage
 * through KhoId, and carries item, lot, price, date and source fields.
 */
using Business.DTO;
using System;

namespace Business.CommonBusiness.KhoVatTu
{
    public class TonDauKyChiTietDto
    {
        public decimal? TonDauKyChiTietId { get; set; }
        public decimal KhoId { get; set; }
        /// <summary>
        /// A non-nullable decimal, so a line with no parent set reads 0.
        /// </summary>
        public decimal TonDauKyId { get; set; }
        public decimal? CoSoId { get; set; }
        public decimal VatTuId { get; set; }
        /// <summary>
        /// SoLuong is an int here, while the other stock DTOs use decimal. Fractional quantities
        /// cannot be held.
        /// </summary>
        public int SoLuong { get; set; }
        public decimal? DonGia { get; set; }
        public DateTime? NgaySanXuat { get; set; }
        public DateTime? HanDung { get; set; }
        public string SoLo { get; set; }
        public int? ChiThiDongBangId { get; set; }
        public int? ChiThiNhietDoId { get; set; }
        public decimal? NhaSanXuatId { get; set; }
        public decimal? NhaCungCapId { get; set; }
        public int? NguonCungCapId { get; set; }
        public decimal? NguoiTao { get; set; }
        public decimal? NguoiSua { get; set; }
        public DateTime? NgayTao { get; set; }
        public DateTime? NgaySua { get; set; }
    }
}
