using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Dose history broken down per antigen, with sequence counters and place names.
    /// </summary>
    public class LichSuTiemKhangNguyenBO
    {
        public decimal DOI_TUONG_ID { get; set; }
        public decimal KHANG_NGUYEN_ID { get; set; }
        public decimal LICH_SU_TIEM_ID { get; set; }
        public short? STT { get; set; }
        /// <summary>
        /// Unlike STT these counters are non-nullable and default to 0 when not filled.
        /// </summary>
        public short STT_VGB { get; set; }
        public short VGBSS_24h { get; set; }
        public string TEN_KHANG_NGUYEN { get; set; }
        public int? VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public short? TCMR { get; set; }
        public short THU_TU_MUI_TIEM { get; set; }
        public short? SO_MUI_UV { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public short? TRANG_THAI_MUI_TIEM { get; set; }
        public string DS_KHANG_NGUYEN { get; set; }
        public short? LOAI_CO_SO_TIEM { get; set; }
        public int? DUONG_DUNG { get; set; }
        public int? TINH_ID { get; set; }
        public int? HUYEN_ID { get; set; }
        public int? XA_ID { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public decimal? CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public string TEN_CO_SO_CAP_NHAT { get; set; }
        public string DIA_DIEM_TIEM_KHAC { get; set; }
        public int? STT_DPT_VGB_HIB { get; set; }
        public short? COVID { get; set; }
    }
}
