/*
 * Holds one stock line. It is keyed by a nullable KhoChiTietId and links to a storage id (KhoId),
 * an item id (VatTuId) and a site id (CoSoId), with lot, quantity, price, dates and producer and
 * supplier ids.
 */
using Business.DTO;
using System;

namespace Business.CommonBusiness.KhoVatTu
{
    public class KhoChiTietDto
    {
        public decimal? KhoChiTietId { get; set; }
        public decimal? KhoId { get; set; }
        public decimal? VatTuId { get; set; }
        public string SoLo { get; set; }
        public decimal SoLuong { get; set; }
        public decimal? DonGia { get; set; }
        /// <summary>
        /// These are non-nullable ints that read 0 when unset, whereas GiaoDichVatTuDto uses short?
        /// for the same ids.
        /// </summary>
        public int ChiThiDongBangId { get; set; }
        public int ChiThiNhietDoId { get; set; }
        public DateTime? NgaySanXuat { get; set; }
        public DateTime? HanDung { get; set; }
        public decimal? NguoiTao { get; set; }
        public decimal? NguoiSua { get; set; }
        public DateTime? NgayTao { get; set; }
        public DateTime? NgaySua { get; set; }
        public decimal? NhaSanXuatId { get; set; }
        public decimal? NhaCungCapId { get; set; }
        public int? NguonCungCapId { get; set; }
        /// <summary>
        /// CoSoId is non-nullable, so an unset site reads 0.
        /// </summary>
        public decimal CoSoId { get; set; }
        public decimal? SoLoNhapId { get; set; }
    }
}
