/*
 * Result shapes for aggregated counts and ratios. Each class is a flat set of properties with no
 * logic, so totals, percentages and ratios arrive already computed. Nothing here checks that parts
 * add up to their total.
 */
namespace Business.CommonBusiness.Dashboard
{
    public class ChartModel
    {
        public string TEN_XA { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_TINH { get; set; }
        public int TONG_SO_TCDD { get; set; }
        public int TONG_SO_TRE { get; set; }
        public int TONG_SO_TIEM_KHANG_NGUYEN { get; set; }
        /// <summary>
        /// A double ratio, while BieuDoDayDuKhangNguyenModel keeps its percentages as int, so
        /// moving values between them needs rounding.
        /// </summary>
        public double TY_LE_TIEM_KHANG_NGUYEN { get; set; }

        public string GEO_CODE { get; set; }

    }

    public class BieuDoDayDuKhangNguyenModel
    {
        public string TEN_KHANG_NGUYEN { get; set; }
        public int TONG_SO_TRE_DA_TIEM { get; set; }
        public int TONG_SO_TRE_CHUA_TIEM { get; set; }
        /// <summary>
        /// Int percentages can't hold fractions, so the two PHAN_TRAM values need not sum to
        /// exactly 100 after whatever rounding filled them.
        /// </summary>
        public int PHAN_TRAM_TONG_SO_TRE_DA_TIEM { get; set; }
        public int PHAN_TRAM_TONG_SO_TRE_CHUA_TIEM { get; set; }
        public int TONG_SO_TRE { get; set; }
    }

    public class DoiTuong2BO
    {
        /// <summary>
        /// A decimal id, while the place ids below are int. Each place level appears twice, once
        /// with a DangKy suffix and once without, and the two sets are stored independently.
        /// </summary>
        public decimal DoiTuong2Id { get; set; }
        public string HoTen { get; set; }
        /// <summary>
        /// NgaySinh is a string, so its format is whatever the producer wrote; no date parsing
        /// happens here.
        /// </summary>
        public string NgaySinh { get; set; }
        public int XaDangKyId { get; set; }
        public int HuyenDangKyId { get; set; }
        public int TinhDangKyId { get; set; }
        public string TenXaDangKy { get; set; }
        public string TenHuyenDangKy { get; set; }
        public string TenTinhDangKy { get; set; }
        public int XaId { get; set; }
        public int HuyenId { get; set; }
        public int TinhId { get; set; }
        public string TenXa { get; set; }
        public string TenHuyen { get; set; }
        public string TenTinh { get; set; }
    }

    public class SoLieuNhomDoiTuongBO
    {
        public int NHOM_SO_SINH { get; set; }
        public int NHOM_1_THANG { get; set; }
        public int NHOM_3_THANG { get; set; }
        public int NHOM_4_THANG { get; set; }
        public int NHOM_5_THANG { get; set; }
        public int NHOM_9_11_THANG { get; set; }
    }

    public class SoLieuPhanUngSauTiemBO
    {
        public int TongPhanUngSauTiem { get; set; }
        public int TongPhanUngThongThuong { get; set; }
        public int TongTaiBienNang { get; set; }
    }

    public class SoLieuPhuNuBO
    {
        public int TongSoPhuNu { get; set; }
        public int TongSoPhuNuCoThai { get; set; }
    }

    public class SoLieuTiemChung
    {
        /// <summary>
        /// THANG is a plain int key. SO_TIEM_LUY_KE is stored alongside SO_TIEM and is not derived
        /// from it here.
        /// </summary>
        public int THANG { get; set; }
        public int SO_TIEM { get; set; }
        public int SO_TIEM_LUY_KE { get; set; }
        public int TONG_DOI_TUONG { get; set; }
    }

    public class SoLieuTongQuanDoiTuongBO
    {
        /// <summary>
        /// Each total sits beside a double ratio field, and the class does not compute the ratios
        /// from the totals.
        /// </summary>
        public int TongDoiTuong { get; set; }
        public double TyLeTongDoiTuong { get; set; }
        public int TongTreEm { get; set; }
        public double TyLeTreEm { get; set; }
        public int TongPhuNu { get; set; }
        public int TongPhuNuCoThai { get; set; }
        public double TyLePhuNu { get; set; }
        public int TongKhac { get; set; }
        public double TyLeKhac { get; set; }
        public int TongTreEmDuoi1Tuoi { get; set; }
        public int TongTreEmTu9Den12Thang { get; set; }
        public int TongTreEmTu18Den24Thang { get; set; }
    }

    public class SoLieuLoaiDoiTuongBO
    {
        public int LOAI_DOI_TUONG { get; set; }
        public int SO_DOI_TUONG { get; set; }
    }

    public class SoLieuTreEmBO
    {
        public int TongTreEm { get; set; }
        public int TongTreDuoi1Tuoi { get; set; }
        public int TongTre18Thang { get; set; }
    }

    public class SoLieuVacxinTonKhoBO
    {
        public string TieuChi { get; set; }
        /// <summary>
        /// SoLuong is a decimal, unlike the int counts in the other classes, so fractional
        /// quantities are kept.
        /// </summary>
        public decimal SoLuong { get; set; }
    }

    public class TongDoiTuongBO
    {
        public int TongDoiTuong { get; set; }
        public int TongVangLai { get; set; }
    }

}
