/*
 * Maps a TCMR.BC_TIEM_CHUNG_ATTRIBUTE row, one criterion with a code, a name and a type for a
 * LOAI_BAO_CAO. BC_TIEM_CHUNG_VALUE rows refer to it by ATTRIBUTE_ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("BC_TIEM_CHUNG_ATTRIBUTE", Schema = "TCMR")]
    public class BC_TIEM_CHUNG_ATTRIBUTE
    {
        [Key]
        public decimal ATTRIBUTE_ID { get; set; }
        public Nullable<decimal> LOAI_BAO_CAO { get; set; }
        public string MA_TIEU_CHI { get; set; }
        public string TEN_TIEU_CHI { get; set; }
        /// <summary>
        /// KIEU_DU_LIEU is a string, and the matching VALUE is also stored as a string, so
        /// interpreting the type is left to the reader.
        /// </summary>
        public string KIEU_DU_LIEU { get; set; }
    }
}
