/*
 * Several plain shapes for MUI_TIEM and VACXIN data: a full dose row, lighter per-plan and
 * per-dose selection rows, a KhangNguyen counter row, and per-slot tallies. VacXinBO alone has
 * logic, a composed string key; the rest are property bags whose unset value-type fields read 0 or
 * false.
 */
using System.Linq;
using System;

namespace Business.CommonBusiness
{
    public class MuiTiem2BO
    {
        public decimal? DON_VI_TUOI { get; set; }
        public string GHI_CHU { get; set; }
        public short? IS_ACTIVE { get; set; }
        public decimal? KHOANG_CACH { get; set; }
        public int MUI_TIEM_ID { get; set; }
        public decimal? NGAY_HET_HIEU_LUC { get; set; }
        public string TEN_MUI_TIEM { get; set; }
        public short THU_TU_MUI_TIEM { get; set; }
        public decimal? TUOI { get; set; }
        public string TEN_VACXIN { get; set; }
        public int VACXIN_ID { get; set; }
        public string TEN_MUI_TIEM_PHU_THUOC { get; set; }
        public int? MUI_TIEM_PHU_THUOC_ID { get; set; }
        /// <summary>
        /// Deferred query, run only when enumerated and again on each enumeration; materialize it
        /// if the values must stay fixed.
        /// </summary>
        public IQueryable<string> KHANG_NGUYEN { get; set; }
        public short TONG_SO_MUI_TIEM { get; set; }
        public decimal KE_HOACH_TIEM_CHI_TIET_ID { get; set; }
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public int isVacXinKeHoach { get; set; }
    }

    /// <summary>
    /// Per-plan selection row; the initializer sets isSelectedVacXin to 0, which is already the
    /// default for a short, so it only makes the starting value explicit.
    /// </summary>
    public class VacXinTheoKeHoach
    {
        public decimal VacxinID { get; set; }
        public string TenVacXin { get; set; }
        public short ThuTuMuiDaTiem { get; set; }
        public short ThuTuMuiTiem { get; set; }
        public short isSelectedVacXin { get; set; } = 0;
        public int TCMR { get; set; }
    }
    public class VacXinBO
    {
        public decimal VACXIN_ID { get; set; }
        public short THU_TU_MUI_TIEM { get; set; }
        /// <summary>
        /// Key built by writing VACXIN_ID and THU_TU_MUI_TIEM back to back with no separator, using
        /// the current culture's decimal formatting; VACXIN_ID 15 with THU_TU_MUI_TIEM 2 gives
        /// "152". It is recomputed on each read.
        /// </summary>
        public string CHECK
        {
            get
            {
                return string.Format("{0}{1}", VACXIN_ID, THU_TU_MUI_TIEM);
            }            
        }

    }
    /// <summary>
    /// The lot lists have no initializer and stay null until assigned; the chosen lot IDs are
    /// nullable, while CanBoIDDaTiem reads 0 when unset.
    /// </summary>
    public class VacXinTiemBO
    {
        public decimal VacxinID { get; set; }
        public string TenVacXin { get; set; }
        public short ThuTuMuiTiem { get; set; }
        public short TrangThaiTiem { get; set; }
        public decimal? VatTuVacxinIDDaChon { get; set; }
        public string SoLoVacxinDaChon { get; set; }
        public decimal? VatTuDungMoiIDDaChon { get; set; }
        public string SoLoDungMoiDaChon { get; set; }
        public DateTime? NgayDaTiem { get; set; }
        public decimal CanBoIDDaTiem { get; set; }
        public System.Collections.Generic.List<VatTuBO> DanhSachLoVacXin { get; set; }
        public System.Collections.Generic.List<VatTuBO> DanhSachLoDungMoi { get; set; }
        public short? VgbssTruoc24h { get; set; }
        public decimal? CHIEU_DAI_NAM { get; set; }
        public decimal? CAN_NANG { get; set; }
        public short SoMuiUonVan { get; set; }
        public decimal? LichSuMangThaiID { get; set; }
        public int KhangNguyenVGBSS { get; set; }
    }
    public class KhangNguyenBO
    {
        public int KhangNguyenID { get; set; }
        public string TenKhangNguyen { get; set; }
        public short LanTiem { get; set; }
        public short stt_vgb { get; set; }
        public short vgbss_24h { get; set; }
    }
    /// <summary>
    /// Same ID and dose-order pair as VacXinBO, but with an int VACXIN_ID and no CHECK key.
    /// </summary>
    public class VACXIN_BO
    {
        public int VACXIN_ID { get; set; }
        public short THU_TU_MUI_TIEM { get; set; }
        public decimal KE_HOACH_TIEM_CHI_TIET_ID { get; set; }
        public short LOAI_KE_HOACH { get; set; }
    }
    public class DS_VACXIN_KE_HOACH
    {
        public int VACXIN_ID { get; set; }
        public short THU_TU_MUI_TIEM { get; set; }
        public string TEN_VACXIN { get; set; }
        public bool CHECK_DA_TIEM { get; set; }
    }
    public class MuiTiemLichTiemBO
    {
        public string TENMUICHITIET { get; set; }
        public int TONG_SO_TRE { get; set; }
        public int TONG_SO_TRE_SANG { get; set; }
        public int TONG_SO_TRE_CHIEU { get; set; }
        public int SO_MUI_DA_TIEM { get; set; }
        public int DOI_TUONG_ID { get; set; }
        public int KE_HOACH_TIEM_CHI_TIET_ID { get; set; }
        public int THU_TU_TIEM { get; set; }
    }
}
