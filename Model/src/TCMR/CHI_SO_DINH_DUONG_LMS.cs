/*
 * Maps a TCMR.CHI_SO_DINH_DUONG_LMS row holding L, M and S values by GIOI_TINH, LH10 and
 * LOAI_CHI_SO.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CHI_SO_DINH_DUONG_LMS", Schema = "TCMR")]
    public class CHI_SO_DINH_DUONG_LMS
    {
        [Key]
        public decimal CHI_SO_DINH_DUONG_LMS_ID { get; set; }
        /// <summary>
        /// GIOI_TINH is a string and LOAI_CHI_SO a short here, while CHI_SO_DINH_DUONG uses bytes
        /// for both, so matching rows across the two needs conversion.
        /// </summary>
        public string GIOI_TINH { get; set; }
        public Nullable<int> LH10 { get; set; }
        public Nullable<decimal> L { get; set; }
        public Nullable<decimal> M { get; set; }
        public Nullable<decimal> S { get; set; }
        public Nullable<short> LOAI_CHI_SO { get; set; }
    }
}
