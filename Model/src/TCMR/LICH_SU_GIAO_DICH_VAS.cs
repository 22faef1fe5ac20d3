/*
 * Holds one record keyed by LICH_SU_GIAO_DICH_VAS_ID; THUE_BAO_ID, NGAY_GIAO_DICH and IS_ACTIVE
 * are non-nullable, so an instance that never sets them holds 0 or DateTime.MinValue rather than
 * null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_GIAO_DICH_VAS
    {
        /// <summary>
        /// Lich su giao dich VAS
        /// </summary>
        [Key]
        public decimal LICH_SU_GIAO_DICH_VAS_ID { get; set; }
        public decimal THUE_BAO_ID { get; set; }
        public System.DateTime NGAY_GIAO_DICH { get; set; }
        public Nullable<decimal> SO_TIEN { get; set; }
        public Nullable<short> LOAI_GIAO_DICH { get; set; }
        public string TEN_GIAO_DICH { get; set; }
        public short IS_ACTIVE { get; set; }
    }
}
