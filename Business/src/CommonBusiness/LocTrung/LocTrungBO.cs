/*
 * Holds one person record: identity, two parallel address groups, vaccination counts, three
 * parallel relative groups, and the creating site and time.
 */
using System;
namespace Business.CommonBusiness.LocTrung
{
    public class LocTrungBO
    {  
        public decimal DoiTuongId { get; set; }
        public string HoTen { get; set; }
        public int GioiTinh { get; set; }
        /// <summary>
        /// NgaySinh is a string, while NgayTao is DateTime?, so any date comparison on it needs
        /// parsing first.
        /// </summary>
        public string NgaySinh { get; set; }
        public string SoDienThoai { get; set; }
        public string Cmt { get; set; }
        public string TenDanToc { get; set; }
        public int? DanTocId { get; set; }
        /// <summary>
        /// The HoKhau and TamTru groups pair each nullable id with a name string at four levels,
        /// plus free-text DiaChi. Nothing here keeps an id and its name consistent.
        /// </summary>
        public decimal? HoKhauTinhId { get; set; }
        public string HoKhauTenTinh { get; set; }
        public decimal? HoKhauHuyenId { get; set; }
        public string HoKhauTenHuyen { get; set; }
        public decimal? HoKhauXaId { get; set; }
        public string HoKhauTenXa { get; set; }
        public decimal? HoKhauThonApId { get; set; }
        public string HoKhauTenThonAp { get; set; }
        public string HoKhauDiaChi { get; set; }
        public decimal? TamTruTinhId { get; set; }
        public string TamTruTenTinh { get; set; }
        public decimal? TamTruHuyenId { get; set; }
        public string TamTruTenHuyen { get; set; }
        public decimal? TamTruXaId { get; set; }
        public string TamTruTenXa { get; set; }
        public decimal? TamTruThonApId { get; set; }
        public string TamTruTenThonAp { get; set; }
        public string TamTruDiaChi { get; set; }
        /// <summary>
        /// Both counts are nullable, so an unknown value is held as null rather than 0.
        /// </summary>
        public int? SoMuiUVSS { get; set; }
        public int? BaoVeUVSS { get; set; }
        /// <summary>
        /// Mother, father and guardian each have the same four fields: name, identity number, phone
        /// and nullable birth year.
        /// </summary>
        public string HoTenMe { get; set; }
        public string CmtMe { get; set; }
        public string DienThoaiMe { get; set; }
        public int? NamSinhMe { get; set; }
        public string HoTenBo { get; set; }
        public string CmtBo { get; set; }
        public string DienThoaiBo { get; set; }
        public int? NamSinhBo { get; set; }
        public string HoTenNguoiBaoHo { get; set; }
        public string CmtNguoiBaoHo { get; set; }
        public string DienThoaiNguoiBaoHo { get; set; }
        public int? NamSinhNguoiBaoHo { get; set; }
        public string MaDoiTuong { get; set; }
        public decimal? CoSoTaoId { get; set; }
        public string TenCoSoTao { get; set; }
        public DateTime? NgayTao { get; set; }
    }
}
