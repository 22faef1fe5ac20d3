/*
 * Maps one row of the supply-kind lookup: a decimal key, a text code, a name, creator and editor
 * details, a nullable active flag and a resource key.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Kinds of supplies; the resource key points to a localized name.
    /// </summary>
    public class LOAI_VAT_TU
    {
        [Key]
        public decimal LOAI_VAT_TU_ID { get; set; }
        /// <summary>
        /// The code is text and kept apart from the decimal key, so a kind has both a numeric and a
        /// text identifier.
        /// </summary>
        public string MA_LOAI_VAT_TU { get; set; }
        public string TEN_LOAI_TU { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string RESOURCE_KEY { get; set; }
    }
}
