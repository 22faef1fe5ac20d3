/*
 * Maps a TCMR.DICH_VU_LOAI_DOI_TUONG row pairing a DICH_VU_ID with a LOAI_DOI_TUONG_ID, plus audit
 * and active fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DICH_VU_LOAI_DOI_TUONG", Schema = "TCMR")]

    public class DICH_VU_LOAI_DOI_TUONG
    {
        [Key]
        public decimal DICH_VU_LOAI_DOI_TUONG_ID { get; set; }
        /// <summary>
        /// Both ids are nullable, and no key in this model covers the pair, so the model does not
        /// stop the same pairing from appearing in several rows.
        /// </summary>
        public Nullable<decimal> DICH_VU_ID { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<short> LOAI_DOI_TUONG_ID { get; set; }
    }
}
