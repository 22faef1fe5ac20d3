/*
 * Maps a TCMR.BENH_TRUYEN_NHIEM lookup row with TEN_BENH, an ICD10 code string, an active flag and
 * HH.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("BENH_TRUYEN_NHIEM", Schema = "TCMR")]
    public class BENH_TRUYEN_NHIEM
    {
        /// <summary>
        /// The key is an int, while many TCMR keys in this model are decimals.
        /// </summary>
        [Key]
        public int BENH_TRUYEN_NHIEM_ID { get; set; }
        public string TEN_BENH { get; set; }
        public string ICD10 { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string HH { get; set; }
    }
}
