/*
 * Maps a TCMR.DICH_VU row: a code and name with PHI_DICH_VU, GIA_BAN, LOI_NHUAN, message count, a
 * time amount with its unit, dose count, and audit and active fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DICH_VU", Schema = "TCMR")]

    public class DICH_VU
    {
        [Key]
        public decimal DICH_VU_ID { get; set; }
        public string MA_DICH_VU { get; set; }
        public string TEN_DICH_VU { get; set; }
        public string MO_TA { get; set; }
        /// <summary>
        /// PHI_DICH_VU, GIA_BAN and LOI_NHUAN are independent nullable columns, and nothing here
        /// derives one from the others, so a caller that changes one must keep the rest consistent
        /// itself.
        /// </summary>
        public Nullable<decimal> PHI_DICH_VU { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<decimal> LOI_NHUAN { get; set; }
        public Nullable<int> SO_TIN_NHAN { get; set; }
        /// <summary>
        /// THOI_GIAN_NHAN is a bare number whose unit is given by DON_VI_THOI_GIAN, so the two must
        /// be read together.
        /// </summary>
        public Nullable<int> THOI_GIAN_NHAN { get; set; }
        public Nullable<decimal> LOAI_DICH_VU { get; set; }
        public Nullable<decimal> GIA_BAN { get; set; }
        public Nullable<short> DON_VI_THOI_GIAN { get; set; }
        public Nullable<decimal> SO_MUI_TIEM { get; set; }
        public Nullable<decimal> UONG_VITAMIN_A { get; set; }
    }
}
