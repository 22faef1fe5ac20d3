/*
 * Holds one record keyed by a decimal, with a required DOI_TUONG_ID and THOI_GIAN_NHAC; the text
 * fields, TRANG_THAI_GUI and THOI_GIAN_GUI may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class LICH_NHAN_TIN
    {
        [Key]
        public decimal LICH_NHAN_TIN_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public string HO_TEN { get; set; }
        public Nullable<System.DateTime> NGAY_SINH { get; set; }
        public Nullable<decimal> DICH_VU_DANG_KY_ID { get; set; }
        public Nullable<decimal> DICH_VU_ID { get; set; }
        public string TEN_DICH_VU { get; set; }
        /// <summary>
        /// THOI_GIAN_NHAC is a non-nullable DateTime and reads DateTime.MinValue if never assigned,
        /// while THOI_GIAN_GUI below may be null.
        /// </summary>
        public System.DateTime THOI_GIAN_NHAC { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string NOI_DUNG { get; set; }
        public string NOI_DUNG_EN { get; set; }
        public Nullable<short> TRANG_THAI_GUI { get; set; }
        public Nullable<System.DateTime> THOI_GIAN_GUI { get; set; }
        /// <summary>
        /// DANH_SACH_DICH_VU_CHI_TIET is a single string, and this class does not parse any
        /// structure inside it.
        /// </summary>
        public string DANH_SACH_DICH_VU_CHI_TIET { get; set; }
    }
}
