/*
 * Holds one record keyed by a short NGUON_CUNG_CAP_ID, with all other members nullable or strings,
 * so any of them may be absent.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class NGUON_CUNG_CAP
    {
        /// <summary>
        /// Nguồn cung cấp tttm
        /// </summary>
        [Key]
        public short NGUON_CUNG_CAP_ID { get; set; }
        public string TEN_NGUON_CUNG_CAP { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<DateTime> NGAY_TAO { get; set; }
        public Nullable<DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
