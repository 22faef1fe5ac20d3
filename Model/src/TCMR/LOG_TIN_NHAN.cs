/*
 * Holds one record keyed by LOG_TIN_NHAN_ID; DOI_TUONG_ID and THOI_GIAN_GUI are non-nullable, so
 * an instance built without them holds 0 and DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LOG_TIN_NHAN
    {
        [Key]
        public decimal LOG_TIN_NHAN_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public Nullable<short> LOAI_TIN_NHAN { get; set; }
        public DateTime THOI_GIAN_GUI { get; set; }
        public string NOI_DUNG { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public Nullable<decimal> DICH_VU_DANG_KY_ID { get; set; }
        public Nullable<short> MOBILE_NETWORK { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public Nullable<decimal> DAI_LY_ID { get; set; }
        /// <summary>
        /// A nullable short, where null and 0 stay distinct; the class does not relate it to the
        /// length of NOI_DUNG.
        /// </summary>
        public Nullable<short> SO_TIN_NHAN { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
    }
}
