/*
 * Plain data carriers with no logic: ErrorBO pairs a bool flag with a key and message, and
 * GiaoDichBO and ThongTinNhaCungCapBO hold transaction rows. Every member is an auto-property, so
 * unset values are null, 0, false or DateTime.MinValue.
 */
using System;


namespace Business.CommonBusiness
{    
    /// <summary>
    /// Represents a ErrorBO object.
    /// </summary>
    public class ErrorBO
    {

        public bool error { get; set; }

        public string errorKey { get; set; }

        public string message { get; set; }
    }

    public class GiaoDichBO
    {
        public decimal GiaoDichID { get; set; }
        public string MaPhieu { get; set; }
        public string NhaCungCap { get; set; }
        public string LoaiPhieuNhap { get; set; }
        /// <summary>
        /// NgayXuat and NgayNhap are non-nullable, so an unset one reads as DateTime.MinValue;
        /// among GiaoDichBO's value-type members only TrangThai can be null.
        /// </summary>
        public DateTime NgayXuat { get; set; }
        public DateTime NgayNhap { get; set; }
        public string NguoiNhap { get; set; }
        public string NguoiXuat { get; set; }
        public string GhiChu { get; set; }
        public string MaLoaiGiaoDich { get; set; }
        public bool IsShowDelete { get; set; }
        public decimal LoaiGiaoDichID { get; set; }
        public string DonViNhapXuat { get; set; }
        public decimal KhoXuatID { get; set; }
        public short? TrangThai { get; set; }
    }

    public class ThongTinNhaCungCapBO
    {
        public string MaPhieu { get; set; }
        public string NgayGiaoDich { get; set; }
        public short? LoaiGiaoDich { get; set; }
        public decimal? GiaoDichVatTuId { get; set; }
        public string SoLo { get; set; }
        public int? SoLuong { get; set; }
        public int? NhaCungCapId { get; set; }
        public string TenNhaCungCap { get; set; }
    }
}
