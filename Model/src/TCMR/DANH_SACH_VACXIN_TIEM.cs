/*
 * Maps a TCMR.DANH_SACH_VACXIN_TIEM row: one MUI_TIEM_ID under a KE_HOACH_TIEM_CHI_TIET_ID, with
 * an optional VACXIN_ID and THU_TU_MUI_TIEM order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DANH_SACH_VACXIN_TIEM", Schema = "TCMR")]

    public class DANH_SACH_VACXIN_TIEM
    {
        [Key]
        public decimal DANH_SACH_VACXIN_TIEM_ID { get; set; }
        public decimal KE_HOACH_TIEM_CHI_TIET_ID { get; set; }
        /// <summary>
        /// MUI_TIEM_ID is required and saves 0 if unset, while VACXIN_ID may be null.
        /// </summary>
        public int MUI_TIEM_ID { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<int> VACXIN_ID { get; set; }
        public Nullable<short> THU_TU_MUI_TIEM { get; set; }
    }
}
