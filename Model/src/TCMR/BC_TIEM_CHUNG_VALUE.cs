/*
 * Maps a TCMR.BC_TIEM_CHUNG_VALUE row: the text VALUE of one ATTRIBUTE_ID for one BC_TIEM_CHUNG
 * report.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("BC_TIEM_CHUNG_VALUE", Schema = "TCMR")]
    public class BC_TIEM_CHUNG_VALUE
    {
        [Key]
        public decimal BC_TIEM_CHUNG_VALUE_ID { get; set; }
        public decimal BC_TIEM_CHUNG_ID { get; set; }
        public decimal ATTRIBUTE_ID { get; set; }
        /// <summary>
        /// Numbers are stored as text here, so whoever reads them must parse them.
        /// </summary>
        public string VALUE { get; set; }
    }
}
