/*
 * Pairs a list of per-facility rows with one extra row of the same type, and defines that row as
 * three descriptive fields followed by int counters. Nothing here sums the list into DataCong, so
 * the code filling the view must keep the two consistent.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class ThongKeSuDungTaiKhoanTuyenCoSoBOInputView
    {
        public List<ThongKeSuDungTaiKhoanTuyenCoSoBO> DataDiaPhuong { get; set; }
        public ThongKeSuDungTaiKhoanTuyenCoSoBO DataCong { get; set; }
    }

    public class ThongKeSuDungTaiKhoanTuyenCoSoBO
    {
        public string CoSo { get; set; }
        /// <summary>
        /// PhanLoai is an int code stored next to the text LoaiHinhCoSo, and the class does not
        /// derive either from the other.
        /// </summary>
        public int PhanLoai { get; set; }
        public string LoaiHinhCoSo { get; set; }
        public int SoTreDuoi1Tuoi { get; set; }
        public int SoTre1Den5Tuoi { get; set; }
        public int SoPhuNu15Den35 { get; set; }

        public int SoPhuNuCoThai { get; set; }

        /// <summary>
        /// Duplicates are counted twice here: SoDTTrungLapTrenDiaBan and SoDTTrungLapDoCSTao are
        /// separate counters.
        /// </summary>
        public int SoDTTrungLapTrenDiaBan { get; set; }

        public int SoDTTrungLapDoCSTao { get; set; }
        public int SoDTNgungTheoDoi { get; set; }
        public int SoDTBiXoa { get; set; }
        public int SoKHTiemTreEmDuocLap { get; set; }
        public int SoKHTiemUVChoPN { get; set; }
        public int SoNhapLieuTheoQT4Buoc { get; set; }

        public int SoPhieuNhapCapPhat { get; set; }
        public int SoPhieuXuat { get; set; }

        /// <summary>
        /// Six edit counters, one per report code in the names, each defaulting to 0.
        /// </summary>
        public int SoLanSuaBC02_01 { get; set; }
        public int SoLanSuaBC02_03 { get; set; }
        public int SoLanSuaBC03_01 { get; set; }
        public int SoLanSuaBC03_03 { get; set; }
        public int SoLanSuaBC04 { get; set; }
        public int SoLanSuaBC05_01 { get; set; }
    }
}
