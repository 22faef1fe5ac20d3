/*
 * Holds the header of one PhieuNhapKho entry: decimal ids, code, NhaCungCap and type text, date,
 * user, note, SoLo and KhoXuatID. NgayNhap is non-nullable, so an unset date reads as
 * DateTime.MinValue.
 */
using System;

namespace Business.CommonBusiness
{
    public class PhieuNhapKhoBO
    {
        public decimal GiaoDichID { get; set; }
        public string MaPhieu { get; set; }
        public string NhaCungCap { get; set; }
        public string LoaiPhieuNhap { get; set; }
        public DateTime NgayNhap { get; set; }
        public string NguoiNhap { get; set; }
        public string GhiChu { get; set; }
        public string MaLoaiGiaoDich { get; set; }
        public string SoLo { get; set; }
        public decimal LoaiGiaoDichID { get; set; }
        public decimal KhoXuatID { get; set; }
    }
}
