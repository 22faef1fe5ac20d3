/*
 * Maps a TCMR.CHUC_VU lookup row with a short key, a name, an active flag and a RESOURCE_KEY;
 * CAN_BO.CHUC_VU holds this short id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CHUC_VU", Schema = "TCMR")]
    public class CHUC_VU
    {
        [Key]
        public short CHUC_VU_ID { get; set; }
        public string TEN_CHUC_VU { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string RESOURCE_KEY { get; set; }
    }
}
