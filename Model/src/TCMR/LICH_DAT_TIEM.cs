/*
 * Holds one record keyed by a decimal; DOI_TUONG_ID and NGAY_DAT_TIEM are its other non-nullable
 * values, and the rest may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class LICH_DAT_TIEM
    {
        [Key]
        public decimal LICH_DAT_TIEM_ID { get; set; }
        public Nullable<decimal> THUE_BAO_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        /// <summary>
        /// NGAY_DAT_TIEM is a DateTime and NGAY_DAT_TIEM_TEXT a separate string; the class keeps no
        /// link between them, so each is set on its own and they can differ.
        /// </summary>
        public System.DateTime NGAY_DAT_TIEM { get; set; }
        public string NGAY_DAT_TIEM_TEXT { get; set; }
        public string KHUNG_THOI_GIAN { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        public string GHI_CHU { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public string EMAIL { get; set; }
    }
}
