/*
 * Carries one agent top-up record, holding its date both as a DateTime and as preformatted text.
 */
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// One agent top-up (LICH_SU_NAP_TIEN_DAI_LY) with its date as dd/MM/yyyy hh24:mi:ss text.
    /// </summary>
    public class LichSuNapTienBO
    {
        public decimal LICH_SU_NAP_TIEN_DAI_LY_ID { get; set; }
        public decimal? DAI_LY_ID { get; set; }
        /// <summary>
        /// Cannot be null, so an unset date reads DateTime.MinValue, while NGAY_NAP_STR stays null
        /// in that case.
        /// </summary>
        public DateTime NGAY_NAP { get; set; }
        public string NGAY_NAP_STR { get; set; }
        public string MA_THE_CAO { get; set; }
        public string SO_SERI { get; set; }
        public decimal? SO_TIEN { get; set; }
        public string CODE { get; set; }
        public string MESSAGE { get; set; }
        public string TOP_UP_RESULT { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        /// <summary>
        /// The transfer fields are nullable and stay null on a row that has no transfer values.
        /// </summary>
        public short? LOAI_GIAO_DICH { get; set; }
        public decimal? DAI_LY_CHUYEN { get; set; }
        public DateTime? NGAY_CHUYEN { get; set; }
    }
}
