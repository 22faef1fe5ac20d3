/*
 * Maps a TCMR.CHI_THI_TINH_TRANG_VAC_XIN row with a short key, a LOAI_CHI_THI code, a name, an
 * active flag, audit fields and a RESOURCE_KEY.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CHI_THI_TINH_TRANG_VAC_XIN", Schema = "TCMR")]
    public class CHI_THI_TINH_TRANG_VAC_XIN
    {
        [Key]
        public short CHI_THI_ID { get; set; }
        /// <summary>
        /// LOAI_CHI_THI and IS_ACTIVE are non-nullable shorts, so an unset new object saves 0 for
        /// both.
        /// </summary>
        public short LOAI_CHI_THI { get; set; }
        public string TEN { get; set; }
        public short IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public string RESOURCE_KEY { get; set; }
    }
}
