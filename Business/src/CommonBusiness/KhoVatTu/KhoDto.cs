/*
 * Holds one storage record: its code, name and place, the owning site, three nullable location
 * ids, a type code and audit fields.
 */
using Business.DTO;
using System;

namespace Business.CommonBusiness.KhoVatTu
{
    public class KhoDto
    {
        public decimal? KhoId { get; set; }
        public string MaKho { get; set; }
        public string TenKho { get; set; }
        public string DiaDiem { get; set; }
        public decimal? CoSoQuanLy { get; set; }
        /// <summary>
        /// TinhId, HuyenId and XaId are each nullable, so any level can be missing.
        /// </summary>
        public int? TinhId { get; set; }
        public int? HuyenId { get; set; }
        public int? XaId { get; set; }
        public short? LoaiKho { get; set; }
        public decimal? NguoiTao { get; set; }
        public DateTime? NgayTao { get; set; }
        public decimal? NguoiSua { get; set; }
        public DateTime? NgaySua { get; set; }
    }
}
