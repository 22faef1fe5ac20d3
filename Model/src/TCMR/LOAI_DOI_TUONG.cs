/*
 * Holds one record keyed by a short LOAI_DOI_TUONG_ID, so key values must fit in -32768..32767.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LOAI_DOI_TUONG
    {
        [Key]
        public short LOAI_DOI_TUONG_ID { get; set; }
        public string TEN_LOAI_DOI_TUONG { get; set; }
        public string MO_TA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
