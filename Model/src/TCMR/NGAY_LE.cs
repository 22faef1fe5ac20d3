/*
 * Holds one record keyed by NGAY_LE_ID; DAI_LY_ID and NGAY are required, and nothing in the class
 * prevents two records with the same DAI_LY_ID and NGAY.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class NGAY_LE
    {
        [Key]
        public decimal NGAY_LE_ID { get; set; }
        public decimal DAI_LY_ID { get; set; }
        public System.DateTime NGAY { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
