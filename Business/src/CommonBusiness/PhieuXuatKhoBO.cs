/*
 * Mirrors PhieuNhapKhoBO for the Xuat side. It has DonViNhan in place of NhaCungCap and a short
 * TrangThai instead of SoLo and KhoXuatID, and it has no logic.
 */
using System;

namespace Business.CommonBusiness
{
    public class PhieuXuatKhoBO
    {
        public decimal GiaoDichID { get; set; }
        public string MaPhieu { get; set; }
        public string DonViNhan { get; set; }
        public string LoaiPhieuXuat { get; set; }
        public DateTime NgayXuat { get; set; }
        public string NguoiXuat { get; set; }
        public string GhiChu { get; set; }
        public string MaLoaiGiaoDich { get; set; }
        public decimal LoaiGiaoDichID { get; set; }
        public short TrangThai { get; set; }
    }
}
