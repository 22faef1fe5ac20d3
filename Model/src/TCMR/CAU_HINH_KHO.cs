/*
 * Maps a TCMR.CAU_HINH_KHO row for a KHO_ID, holding HAN_SU_DUNG, a minimum and a maximum level,
 * and an active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CAU_HINH_KHO", Schema = "TCMR")]
    public class CAU_HINH_KHO
    {
        [Key]
        public decimal CAU_HINH_ID { get; set; }
        public Nullable<decimal> KHO_ID { get; set; }
        public Nullable<decimal> HAN_SU_DUNG { get; set; }
        /// <summary>
        /// Both limits are nullable, and this class does not require MUC_TOI_THIEU to be at most
        /// MUC_TOI_DA.
        /// </summary>
        public Nullable<decimal> MUC_TOI_THIEU { get; set; }
        public Nullable<decimal> MUC_TOI_DA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
