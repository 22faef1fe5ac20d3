/*
 * Holds one configuration per DaiLyId. Every setting, including both ThoiGianTiem values, is a
 * plain string, so any format rules must live in the code that reads it.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class CauHinhDaiLyBO
    {
        public Nullable<decimal> DaiLyId { get; set; }
        public string ThoiGianTiemSang { get; set; }
        public string ThoiGianTiemChieu { get; set; }
        public string DienThoaiLienHe { get; set; }
        public string DiaDiemTiem { get; set; }
        public string MauTinNhanMoiTiem { get; set; }
        public string MauTinNhanNhacLich { get; set; }
    }
}
