/*
 * Plain record. Only NguoiTao and NguoiSua are nullable, so every other unset numeric reads zero.
 */
namespace Business.CommonBusiness.DichVuVAS
{
    public class DichVuTCMRBO
    {
        public decimal DichVuId { get; set; }
        public string MaDichVu { get; set; }
        public string TenDichVu { get; set; }
        public string MoTa { get; set; }
        public decimal PhiDichVu { get; set; }
        public int LoaiDichVu { get; set; }
        /// <summary>
        /// ThoiGianNhan and DonViThoiGian are paired ints with no enum bounding the unit.
        /// </summary>
        public int ThoiGianNhan { get; set; }
        public int DonViThoiGian { get; set; }
        public decimal GiaBan { get; set; }
        public int SoTinNhan { get; set; }
        public decimal? NguoiTao { get; set; }
        public decimal? NguoiSua { get; set; }
    }
}
