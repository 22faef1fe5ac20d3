/*
 * Maps a TCMR.BINARY_OBJECT row, which pairs an id with a byte array column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("BINARY_OBJECT", Schema = "TCMR")]
    public class BINARY_OBJECT
    {
        [Key]
        public decimal BINARY_OBJECT_ID { get; set; }
        /// <summary>
        /// The whole array is loaded into memory whenever the entity is materialized.
        /// </summary>
        public byte[] DATA { get; set; }
    }
}
