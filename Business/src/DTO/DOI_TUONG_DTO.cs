/*
 * Holds one DOI_TUONG record as flat nullable columns plus nested lists of LICH_SU_TIEM_DTO,
 * DINH_DUONG_DTO, KE_HOACH_TIEM_DTO, KE_HOACH_UONG_VITAMINA_DTO and DICH_VU_DANG_KY_DTO_GT items.
 * Read-only properties turn raw fields into display text: numeric codes become Vietnamese labels,
 * dates are formatted as dd/MM/yyyy, and a name is joined with a phone number only when the phone
 * is not blank. The classes after it are the list element types, each carrying an ID and its own
 * formatted date or label.
 */
using System;
using System.Collections.Generic;

namespace Business.DTO
{
    public class DOI_TUONG_DTO
    {
        public short? NGUOI_CHAM_SOC { get; set; }
        public short? NGUNG_THEO_DOI { get; set; }
        public decimal? TINH_DANG_KY_ID { get; set; }
        public decimal? HUYEN_DANG_KY_ID { get; set; }
        public decimal? XA_DANG_KY_ID { get; set; }
        public short? IS_ACTIVE { get; set; }
        public short? TIEM_CHUNG_DAY_DU { get; set; }
        public DateTime? NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        public short? SO_MUI_UVSS_ME_TIEM { get; set; }
        public short? TRE_DUOC_BAO_VE_UVSS { get; set; }
        public string HO_TEN_EN { get; set; }
        public decimal? NGUOI_SUA { get; set; }
        public short? NAM_SINH_ME { get; set; }
        public short? NAM_SINH_NGUOI_BAO_HO { get; set; }
        public string TEN_ME_EN { get; set; }
        public string TEN_BO_EN { get; set; }
        public string TEN_NGUOI_BAO_HO_EN { get; set; }
        public string DIA_CHI_DANG_KY { get; set; }
        public int? THON_AP_DANG_KY_ID { get; set; }
        public string GHI_CHU { get; set; }
        public string PID { get; set; }
        public short? SO_MUI_UV_DA_TIEM { get; set; }
        public string NGUON_TAO { get; set; }
        public string NGUON_SUA { get; set; }
        public short? NAM_SINH_BO { get; set; }
        public short? DU_MUI_BAI_LIET { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public DateTime? NGAY_TAO { get; set; }
        public decimal DOI_TUONG_2_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public short? GIOI_TINH { get; set; }
        public string DIA_CHI { get; set; }
        public int? THON_AP_ID { get; set; }
        public int XA_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public string TEN_BO { get; set; }
        public DateTime? NGAY_SUA { get; set; }
        public string CMT_BO { get; set; }
        public string TEN_ME { get; set; }
        public string CMT_ME { get; set; }
        public string DIEN_THOAI_ME { get; set; }
        public string TEN_NGUOI_BAO_HO { get; set; }
        public string CMT_NGUOI_BAO_HO { get; set; }
        public string DIEN_THOAI_NGUOI_BAO_HO { get; set; }
        public decimal? CO_SO_ID { get; set; }
        public short? DAN_TOC_ID { get; set; }
        public short? TON_GIAO_ID { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string MA_DINH_DANH { get; set; }
        public string DIEN_THOAI_BO { get; set; }
        public DateTime? NGAY_DU_MUI_BAI_LIET { get; set; }
        public string DIA_CHI_TAM_TRU { get; set; }
        public string HO_KHAU_THUONG_TRU { get; set; }
        /// <summary>
        /// The nested lists have no initializer, so they stay null until a caller assigns them.
        /// </summary>
        public List<LICH_SU_TIEM_DTO> LICH_SU_TIEM { get; set; }
        public List<DINH_DUONG_DTO> DINH_DUONG { get; set; }
        public List<KE_HOACH_TIEM_DTO> KE_HOACH_TIEM { get; set; }
        public List<KE_HOACH_UONG_VITAMINA_DTO> KE_HOACH_UONG_VITAMINA { get; set; }
        public List<DICH_VU_DANG_KY_DTO_GT> DICH_VU_DANG_KY { get; set; }
        public string DANH_SACH_ID { get; set; }
        public string DANH_SACH_MA_DT { get; set; }
        public string DANH_SACH_LICH_SU_TIEM_ID { get; set; }
        public string DANH_SACH_DINH_DUONG_ID { get; set; }
        public string DANH_SACH_KE_HOACH_TIEM_ID { get; set; }
        public string DANH_SACH_KE_HOACH_VITAMINA_ID { get; set; }
        public string DAN_TOC { get; set; }
        public string NGUOI_TAO_STRING { get; set; }

        /// <summary>
        /// 1 and 2 map to fixed labels; any other value, including null, gives "Khác".
        /// </summary>
        public string NGUOI_CHAM_SOC_TEN
        {
            get
            {
                if (NGUOI_CHAM_SOC == 1) return "Mẹ";
                if (NGUOI_CHAM_SOC == 2) return "Bố";
                return "Khác";
            }
        }

        public string THONG_TIN_ME
        {
            // A null or whitespace-only phone adds nothing. A null name concatenates as empty, so
            // TEN_ME null with phone 0123 yields " - 0123", and when both are null the result is
            // an empty string.
            get { return TEN_ME + ((DIEN_THOAI_ME != null && DIEN_THOAI_ME.Trim() != "") ? " - " + DIEN_THOAI_ME : ""); }
        }

        public string THONG_TIN_BO
        {
            get { return TEN_BO + ((DIEN_THOAI_BO != null && DIEN_THOAI_BO.Trim() != "") ? " - " + DIEN_THOAI_BO : ""); }
        }

        public string THONG_TIN_NGUOI_GIAM_HO
        {
            get
            {
                // Reads the TEN_NGUOI_BAO_HO and DIEN_THOAI_NGUOI_BAO_HO fields and follows the
                // same rule as THONG_TIN_ME.
                return TEN_NGUOI_BAO_HO +
                       ((DIEN_THOAI_NGUOI_BAO_HO != null && DIEN_THOAI_NGUOI_BAO_HO.Trim() != "")
                           ? " - " + DIEN_THOAI_NGUOI_BAO_HO
                           : "");
            }
        }

        public string NGAY_SINH_STRING
        {
            // A null date formats as an empty string. In a custom format the / is the current
            // culture's date separator, so the output depends on the thread culture; MM is the
            // month, not minutes.
            get { return string.Format("{0:dd/MM/yyyy}", NGAY_SINH); }
        }

        public string NGAY_TAO_STRING
        {
            // HH is the 24-hour clock, so hours run from 00 to 23.
            get { return string.Format("{0:dd/MM/yyyy HH:mm:ss}", NGAY_TAO); }
        }

        public string GIOI_TINH_STRING
        {
            // Only 1 maps to "Nữ"; every other value, null included, reads as "Nam".
            get { return (GIOI_TINH == 1) ? "Nữ" : "Nam"; }
        }

        public string TRE_DUOC_BAO_VE_UVSS_STRING
        {
            // Only 1 gives "Có"; null and all other values give "Không".
            get { return (TRE_DUOC_BAO_VE_UVSS == 1) ? "Có" : "Không"; }
        }

        public string DANH_SACH_DICH_VU_DANG_KY_ID { get; set; }
    }

    /// <summary>
    /// One LICH_SU_TIEM row; its derived strings build the one-line NOI_DUNG_TIEM summary.
    /// </summary>
    public class LICH_SU_TIEM_DTO
    {
        public decimal LICH_SU_TIEM_ID { get; set; }
        public decimal VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public int THU_TU_MUI_TIEM { get; set; }
        public int TRANG_THAI_MUI_TIEM { get; set; }
        public DateTime NGAY_TIEM { get; set; }
        public string NOI_TIEM { get; set; }

        public string NGAY_TIEM_STRING
        {
            // NGAY_TIEM is not nullable, so an unset value formats as DateTime's minimum date
            // rather than blank.
            get { return string.Format("{0:dd/MM/yyyy}", NGAY_TIEM); }
        }

        public string TRANG_THAI_MUI_TIEM_STRING
        {
            get
            {
                // Codes 1 to 5 have labels; any other code yields an empty string.
                if (TRANG_THAI_MUI_TIEM == 1) return "Chưa tiêm";
                if (TRANG_THAI_MUI_TIEM == 2) return "Đã tiêm";
                if (TRANG_THAI_MUI_TIEM == 3) return "Chống chỉ định";
                if (TRANG_THAI_MUI_TIEM == 4) return "Không đồng ý tiêm";
                if (TRANG_THAI_MUI_TIEM == 5) return "Tạm hoãn tiêm chủng";
                return "";
            }
        }

        public string NOI_DUNG_TIEM
        {
            get
            {
                // Joins the name, dose number, status label and date with separators, and appends
                // the place only when NOI_TIEM is not blank. For example, TEN_VACXIN X with dose 2
                // and status 2 gives "X 2 - Đã tiêm - dd/MM/yyyy". An unmapped status leaves an
                // empty slot between separators.
                return TEN_VACXIN + " " + THU_TU_MUI_TIEM + " - " + TRANG_THAI_MUI_TIEM_STRING + " - " + NGAY_TIEM_STRING +
                       ((NOI_TIEM != null && NOI_TIEM.Trim() != "") ? " - " + NOI_TIEM : "");
            }
        }
    }

    /// <summary>
    /// Element type for DINH_DUONG: an ID plus a non-nullable NGAY_DO and its formatted text.
    /// </summary>
    public class DINH_DUONG_DTO
    {
        public decimal SO_DO_CO_THE_ID { get; set; }
        public DateTime NGAY_DO { get; set; }

        public string NGAY_DO_STRING
        {
            get { return string.Format("{0:dd/MM/yyyy}", NGAY_DO); }
        }
    }

    public class KE_HOACH_TIEM_DTO
    {
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public DateTime NGAY_BAT_DAU { get; set; }

        public string NGAY_BAT_DAU_STRING
        {
            get { return string.Format("{0:dd/MM/yyyy}", NGAY_BAT_DAU); }
        }
    }

    /// <summary>
    /// Has the same shape as KE_HOACH_TIEM_DTO; only the ID field name differs.
    /// </summary>
    public class KE_HOACH_UONG_VITAMINA_DTO
    {
        public decimal KE_HOACH_DINH_DUONG_ID { get; set; }
        public DateTime NGAY_BAT_DAU { get; set; }

        public string NGAY_BAT_DAU_STRING
        {
            get { return string.Format("{0:dd/MM/yyyy}", NGAY_BAT_DAU); }
        }
    }

    /// <summary>
    /// Element of DICH_VU_DANG_KY; every numeric field is nullable, so absent columns stay null.
    /// </summary>
    public class DICH_VU_DANG_KY_DTO_GT
    {
        public decimal? DICH_VU_DANG_KY_ID { get; set; }
        public decimal? DICH_VU_ID { get; set; }
        public string DIEN_THOAI_NHAN_TIN { get; set; }
        public short? SO_TIN_NHAN { get; set; }
        public short? SO_TIN_NHAN_CON_LAI { get; set; }
        public string TEN_NGUOI_DANG_KY { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public decimal? DAI_LY_ID { get; set; }
        public string TEN_DICH_VU { get; set; }
        public short? LOAI_VI { get; set; }
    }
}
