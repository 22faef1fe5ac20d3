/*
 * Pairs a list of per-area rows with one extra row of the same type, plus the row itself: a place
 * name and thirteen int counters. DataCong is not derived from DataDiaPhuong here.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class ThongKeSuDungTaiKhoanTuyenQuanLyInputView
    {
        public List<ThongKeSuDungTaiKhoanTuyenQuanLyBO> DataDiaPhuong { get; set; }
        public ThongKeSuDungTaiKhoanTuyenQuanLyBO DataCong { get; set; }
    }

    public class ThongKeSuDungTaiKhoanTuyenQuanLyBO
    {
        public string DiaPhuong { get; set; }
        public int SoTYT { get; set; }
        public int SoBenhVienPhongSinh { get; set; }
        public int SoCSTCDV { get; set; }
        public int SoTreDuoi1Tuoi { get; set; }
        public int SoTre1Den5Tuoi { get; set; }
        public int SoPhuNu15Den35 { get; set; }
        public int SoPhuNuCoThai { get; set; }
        /// <summary>
        /// Unlike the facility-level row, duplicates here are one SoDTTrungLap counter rather than
        /// two.
        /// </summary>
        public int SoDTTrungLap { get; set; }
        public int SoDTNgungTheoDoi { get; set; }
        public int SoDTBiXoa { get; set; }
        public int SoTYTTaoKHTiem { get; set; }
        public int SoPhieuNhapCapPhat { get; set; }
        public int SoPhieuXuatCapPhattCapPhat { get; set; }
    }
}
