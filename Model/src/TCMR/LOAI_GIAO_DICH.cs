/*
 * Maps one row of the transaction-type lookup: a decimal key, a text code, a display name, who
 * created and last changed it and when, an active flag and a form value.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Lookup table for transaction types, grouped by form.
    /// </summary>
    public class LOAI_GIAO_DICH
    {
        /// <summary>
        /// This decimal key has the same type as the nullable LOAI_GIAO_DICH column on transaction
        /// history rows.
        /// </summary>
        [Key]
        public decimal LOAI_GIAO_DICH_ID { get; set; }
        public string MA_LOAI_GIAO_DICH { get; set; }
        public string TEN_LOAI_GIAO_DICH { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<short> HINH_THUC { get; set; }
    }
}
