/*
 * Maps a TCMR.DICH_VU_DANG_KY row linking a DOI_TUONG_ID to a DICH_VU_ID and subscriber ids. It
 * holds start, expiry and renewal dates, message totals, registrant name and codes, a DAI_LY_ID,
 * and GUI_BCCS, KHOA and LOAI_VI flags.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DICH_VU_DANG_KY", Schema = "TCMR")]

    public class DICH_VU_DANG_KY
    {
        [Key]
        public decimal DICH_VU_DANG_KY_ID { get; set; }
        public Nullable<decimal> DOI_TUONG_ID { get; set; }
        public Nullable<decimal> DICH_VU_ID { get; set; }
        public Nullable<decimal> THUE_BAO_ID { get; set; }
        public Nullable<System.DateTime> NGAY_BAT_DAU { get; set; }
        public Nullable<System.DateTime> NGAY_HET_HAN { get; set; }
        public Nullable<System.DateTime> NGAY_GIA_HAN { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        /// <summary>
        /// SO_TIN_NHAN and SO_TIN_NHAN_CON_LAI are separate nullable ints, and nothing in this
        /// class keeps the remaining count at or below the total.
        /// </summary>
        public Nullable<int> SO_TIN_NHAN { get; set; }
        public string DIEN_THOAI_NHAN_TIN { get; set; }
        public Nullable<int> SO_TIN_NHAN_CON_LAI { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public string TEN_NGUOI_DANG_KY { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public Nullable<short> MOBILE_NETWORK { get; set; }
        /// <summary>
        /// DAI_LY_ID is nullable, so a row can exist without one.
        /// </summary>
        public Nullable<decimal> DAI_LY_ID { get; set; }
        /// <summary>
        /// GUI_BCCS and NGAY_GUI_BCCS are separate columns, so setting the flag does not fill the
        /// date.
        /// </summary>
        public Nullable<short> GUI_BCCS { get; set; }
        public Nullable<System.DateTime> NGAY_GUI_BCCS { get; set; }
        public Nullable<short> KHOA { get; set; }
        /// <summary>
        /// THUE_BAO_ID and TCMR_THUE_BAO_ID are both nullable decimals, and either can be set on
        /// its own.
        /// </summary>
        public Nullable<decimal> TCMR_THUE_BAO_ID { get; set; }
        public Nullable<short> LOAI_VI { get; set; }
    }
}
