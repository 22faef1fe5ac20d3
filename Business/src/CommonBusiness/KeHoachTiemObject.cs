/*
 * A data holder keyed by a decimal KeHoachTiemId. Most codes are non-nullable shorts, while DONE
 * and HinhThucTiemChung are short? and may be null. ListVacxinStr, ThoiGian and DiaDiemTiem are
 * carried as text, and SoTreDaTiem is an int count kept beside TongSoTre.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class KeHoachTiemObject
    {
        public decimal KeHoachTiemId { get; set; }
        public short LoaiKeHoach { get; set; }
        public string ListVacxinStr { get; set; }
        public string ThoiGian { get; set; }
        public short? DONE { get; set; }
        public short SoNgayTiem { get; set; }
        /// <summary>
        /// tong so tre
        /// </summary>
        public int TongSoTre { get; set; }
        public int SoTreDaTiem { get; set; }
        public short TrangThai { get; set; }
        public short TrangThaiTiepDon { get; set; }
        public short ShowInHenTiem { get; set; }
        public string DiaDiemTiem { get; set; }
        public short DaMoiTiem { get; set; }
        public short? HinhThucTiemChung { get; set; }
    }
}
