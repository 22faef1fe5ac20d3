/*
 * Holds one header row per area and month for a neonatal tetanus report; the case rows in
 * BC_TCMR06_UVSS_CHI_TIET carry the same BAO_CAO_ID to attach to it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Monthly neonatal tetanus report header, using the same area and workflow fields as the other
    /// report headers.
    /// </summary>
    public class BC_TCMR06_UVSS
    {
        /// <summary>
        /// BAO_CAO_ID is a decimal key, the same type the case rows use for their link.
        /// </summary>
        [Key]
        public decimal BAO_CAO_ID { get; set; }

        public short THANG { get; set; }

        public short NAM { get; set; }

        public Nullable<decimal> XA_ID { get; set; }

        public Nullable<decimal> HUYEN_ID { get; set; }

        public Nullable<decimal> TINH_ID { get; set; }

        public Nullable<short> CAP { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }

        public Nullable<DateTime> NGAY_GUI { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        public Nullable<decimal> NGUOI_GUI { get; set; }

        /// <summary>
        /// TRANG_THAI and IS_ACTIVE are nullable shorts, so null is a third state besides any
        /// stored code.
        /// </summary>
        public Nullable<short> TRANG_THAI { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
