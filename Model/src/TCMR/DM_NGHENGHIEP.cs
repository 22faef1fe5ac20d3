/*
 * Entity row keyed by a long DM_NGHENGHIEP_ID. NHOM and TIMESTAMP are nullable decimals, and the
 * rest are strings or a nullable short.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DM_NGHENGHIEP
    {
        [Key]
        public long DM_NGHENGHIEP_ID { get; set; }
        public Nullable<decimal> NHOM { get; set; }
        public string NOIDUNG_RUTGON { get; set; }
        public string NOIDUNG { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
        public string GHICHU { get; set; }
    }
}
