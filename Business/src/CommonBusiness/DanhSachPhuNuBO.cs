/*
 * Settable fields only, with no logic or validation. The class does not compute TUOI from
 * NGAY_SINH or SO_NGAY_MANG_THAI from NGAY_MANG_THAI, so callers must fill these consistently.
 */
using System;

namespace Business.CommonBusiness
{
    public class DanhSachPhuNuBO
    {
        public decimal DOI_TUONG_ID { get; set; }
        public string HO_TEN { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public string CMT { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public int? SO_MUI_UV { get; set; }

        public DateTime? NGAY_MANG_THAI { get; set; }
        public DateTime? NGAY_SINH_EM_BE { get; set; }

        public short? TRANG_THAI_MANG_THAI { get; set; }

        public int? TUOI { get; set; }
        /// <summary>
        /// SO_NGAY_MANG_THAI is a non-nullable double that reads 0 when unset, while
        /// KHOANG_CACH_TU_NGAY_HEN_TIEM_CUOI is a double? and can be null.
        /// </summary>
        public Double SO_NGAY_MANG_THAI { get; set; }
        public decimal? KHOANG_CACH_MUI_TIEM { get; set; }
        public int CHONG_CHI_DINH { get; set; }
        public int MUI_TIEM_ID { get; set; }
        public int SO_LAN_MANG_THAI { get; set; }
        public Double? KHOANG_CACH_TU_NGAY_HEN_TIEM_CUOI { get; set; }
        public short? CHUYEN_SANG_NHOM_2 { get; set; }
        public string TEN_MUI_TIEM { get; set; }
        public string DANH_SACH_KHANG_KHUYEN { get; set; }
        public int? VAC_XIN_ID { get; set; }
        public int THU_TU_MUI_TIEM { get; set; }
    }
}
