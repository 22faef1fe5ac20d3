/*
 * Holds one record keyed by an int HUYEN_ID, with several code strings and nullable ordering and
 * flag fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class HUYEN
    {
        [Key]
        public int HUYEN_ID { get; set; }
        public string MAHUYEN { get; set; }
        /// <summary>
        /// TINH_ID is a non-nullable short, so it reads 0 when unset.
        /// </summary>
        public short TINH_ID { get; set; }
        public string TENHUYEN { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
        public Nullable<int> THU_TU { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string GEO_CODE { get; set; }
        public string GSO_ID { get; set; }
        public string CAP { get; set; }
        public string MA_BCCS { get; set; }
    }
}
