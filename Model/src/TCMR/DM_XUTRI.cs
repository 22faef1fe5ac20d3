/*
 * Entity row keyed by a long DM_XUTRI_ID, with NOIDUNG, a nullable short IS_ACTIVE, a nullable
 * decimal TIMESTAMP and GHICHU.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DM_XUTRI
    {
        [Key]
        public long DM_XUTRI_ID { get; set; }
        public string NOIDUNG { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
        public string GHICHU { get; set; }
    }
}
