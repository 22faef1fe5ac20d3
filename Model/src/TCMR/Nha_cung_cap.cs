/*
 * Holds one record keyed by an int NHA_CUNG_CAP_ID, unlike the decimal keys of most neighboring
 * models; every other member is nullable or a string.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class NHA_CUNG_CAP
    {
        [Key]
        public int NHA_CUNG_CAP_ID { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public string NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string DIA_CHI { get; set; }
        public string GHI_CHU { get; set; }
    }
}
