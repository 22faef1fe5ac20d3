/*
 * Entity row keyed by a decimal id. Apart from the NGAY_TIEM date, its other columns, IS_ACTIVE
 * included, are nullable decimals, and DOI_TUONG_2_ID shares the decimal type of the DOI_TUONG_2
 * key.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DOI_TUONG_NGAY_TIEM
    {
        [Key]
        public decimal DOI_TUONG_NGAY_TIEM_ID { get; set; }
        public Nullable<decimal> DOI_TUONG_2_ID { get; set; }
        public Nullable<System.DateTime> NGAY_TIEM { get; set; }
        public Nullable<decimal> BUOI_TIEM { get; set; }
        public Nullable<decimal> TRANG_THAI { get; set; }
        public Nullable<decimal> IS_ACTIVE { get; set; }
    }
}
