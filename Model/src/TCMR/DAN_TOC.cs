/*
 * Maps a TCMR.DAN_TOC lookup row with a short key, TEN_DAN_TOC, an active flag, a GSO_ID kept as a
 * string, and TEN_GOI_KHAC.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DAN_TOC", Schema = "TCMR")]

    public class DAN_TOC
    {
        [Key]
        public short DAN_TOC_ID { get; set; }
        public string TEN_DAN_TOC { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string GSO_ID { get; set; }
        public string TEN_GOI_KHAC { get; set; }
    }
}
