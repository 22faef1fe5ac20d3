/*
 * One row of counts per scheduled date, with the dates kept as strings and ThuTuNgayTiem as a
 * 16-bit integer.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongKeTinNhanBO
    {
        public string NgayBatDau { get; set; }
        public string NgayKeHoach { get; set; }
        public Int16 ThuTuNgayTiem { get; set; }
        public int TongSoTre { get; set; }
        public int TongSoDangKyDichVu { get; set; }
        /// <summary>
        /// DaNhanTinNhan and ChuaNhanTinNhan are independent ints, and nothing here ties their sum
        /// to TongSoDangKyDichVu.
        /// </summary>
        public int DaNhanTinNhan { get; set; }
        public int ChuaNhanTinNhan { get; set; }
    }
}
