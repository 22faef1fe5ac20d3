/*
 * Holds one dose entry for display. Both DateTime fields are non-nullable, so an absent
 * NgayGioPhanUng reads as DateTime.MinValue rather than null.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongTinTiemChungBO
    {
        public string TenVacXin { get; set; }
        public short ThuTuMuiTiem { get; set; }
        public string TenCanBo { get; set; }
        public DateTime NgayTiem { get; set; }
        public DateTime NgayGioPhanUng { get; set; }
    }
}
