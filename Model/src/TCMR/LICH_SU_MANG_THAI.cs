/*
 * Holds one record keyed by LICH_SU_MANG_THAI_ID; apart from the key every property is nullable,
 * and the class sets no defaults or ranges.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_MANG_THAI
    {
        [Key]
        public decimal LICH_SU_MANG_THAI_ID { get; set; }
        public Nullable<decimal> DOI_TUONG_ID { get; set; }
        /// <summary>
        /// A short, so values are limited to -32768..32767, and nothing here checks that it counts
        /// upward for each DOI_TUONG_ID.
        /// </summary>
        public Nullable<short> LAN_MANG_THAI { get; set; }
        public Nullable<System.DateTime> NGAY_MANG_THAI { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        /// <summary>
        /// Ngay sinh em be sau khi DE
        /// </summary>
        public Nullable<System.DateTime> NGAY_SINH_EM_BE { get; set; }
    }
}
