/*
 * Holds one record pairing a required LICH_DAT_TIEM_ID with a required VACXIN_ID, both decimals;
 * LICH_DAT_TIEM_ID has the same type as the key of LICH_DAT_TIEM.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class LICH_DAT_TIEM_VACXIN
    {
        [Key]
        public decimal LICH_DAT_TIEM_VACXIN_ID { get; set; }
        public decimal LICH_DAT_TIEM_ID { get; set; }
        public decimal VACXIN_ID { get; set; }
        /// <summary>
        /// IS_ACTIVE is a plain short and reads 0 when unset.
        /// </summary>
        public short IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGAY_SUA { get; set; }
    }
}
