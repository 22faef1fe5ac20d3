/*
 * Holds one record keyed by LICH_SU_NAP_TIEN_DAI_LY_ID; NGAY_NAP is the only non-nullable member
 * besides the key, so it reads DateTime.MinValue if never assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_NAP_TIEN_DAI_LY
    {
        [Key]
        public decimal LICH_SU_NAP_TIEN_DAI_LY_ID { get; set; }
        public Nullable<decimal> DAI_LY_ID { get; set; }
        public System.DateTime NGAY_NAP { get; set; }
        public string MA_THE_CAO { get; set; }
        public string SO_SERI { get; set; }
        public Nullable<decimal> SO_TIEN { get; set; }
        /// <summary>
        /// CODE, MESSAGE and TOP_UP_RESULT are free strings that the class neither parses nor
        /// validates.
        /// </summary>
        public string CODE { get; set; }
        public string MESSAGE { get; set; }
        public string TOP_UP_RESULT { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public Nullable<short> LOAI_GIAO_DICH { get; set; }
        /// <summary>
        /// Đại lý chuyển thẻ cào cho người khác
        /// </summary>
        public Nullable<decimal> DAI_LY_CHUYEN { get; set; }
        /// <summary>
        /// Nullable, and nothing ties it to whether DAI_LY_CHUYEN is set.
        /// </summary>
        public Nullable<System.DateTime> NGAY_CHUYEN { get; set; }
    }
}
