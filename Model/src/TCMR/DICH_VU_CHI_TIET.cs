/*
 * Maps a TCMR.DICH_VU_CHI_TIET row, a line under a DICH_VU_ID for a LOAI_TIN_NHAN_ID. It can
 * optionally name a vaccine id and name, KHANG_NGUYEN, a dose order and an age.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DICH_VU_CHI_TIET", Schema = "TCMR")]

    public class DICH_VU_CHI_TIET
    {
        [Key]
        public decimal DICH_VU_CHI_TIET_ID { get; set; }
        public decimal LOAI_TIN_NHAN_ID { get; set; }
        public decimal DICH_VU_ID { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<int> VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public string KHANG_NGUYEN { get; set; }
        public Nullable<short> THU_TU_MUI_TIEM { get; set; }
        /// <summary>
        /// TUOI_TIEM is a number whose unit is DON_VI_TUOI_TIEM, so the two are read together.
        /// </summary>
        public Nullable<int> TUOI_TIEM { get; set; }
        public Nullable<short> DON_VI_TUOI_TIEM { get; set; }
    }
}
