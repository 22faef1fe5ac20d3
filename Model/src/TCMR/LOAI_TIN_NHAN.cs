/*
 * Maps one row of the message-type lookup: a decimal key, a description, creator and editor IDs
 * with their dates, and a nullable active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Lookup table for the types of text message.
    /// </summary>
    public class LOAI_TIN_NHAN
    {
        [Key]
        public decimal LOAI_TIN_NHAN_ID { get; set; }
        /// <summary>
        /// A row has no separate name or code column, so this description is its only text.
        /// </summary>
        public string MO_TA { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
