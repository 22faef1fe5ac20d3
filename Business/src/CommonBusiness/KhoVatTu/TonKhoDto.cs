/*
 * TonKhoDto derives from OrderedDto and holds one display row of stock, with names and indicators
 * as text and with quantity, price and expiry.
 */
using Business.DTO;
using System;

namespace Business.CommonBusiness.KhoVatTu
{
    public class TonKhoDto : OrderedDto
    {
        public short LoaiVatTuId { get; set; }
        /// <summary>
        /// VatTuId is an int here, while the other DTOs in this namespace use decimal for it.
        /// </summary>
        public int VatTuId { get; set; }
        public string TenVatTu { get; set; }
        public decimal SoLuong { get; set; }
        public string SoLo { get; set; }
        public decimal? DonGia { get; set; }
        public string QuyCachDongGoi { get; set; }
        /// <summary>
        /// These indicator and name fields are strings, unlike the numeric ids in GiaoDichVatTuDto.
        /// </summary>
        public string ChiThiNhietDo { get; set; }
        public string ChiThiDongBang { get; set; }
        public string NhaSanXuat { get; set; }
        public string NguonCungCap { get; set; }
        public DateTime? HanSuDung { get; set; }
        public short TinhTrangSuDung { get; set; }
        public string DonViTinh { get; set; }
        public string DonViTinhQuyDoi { get; set; }
    }
}
