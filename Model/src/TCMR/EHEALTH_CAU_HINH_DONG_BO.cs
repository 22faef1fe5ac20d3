/*
 * Entity row keyed by a decimal id. CAP is a nullable byte, so it holds null or a value from 0 to
 * 255.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    
    public partial class EHEALTH_CAU_HINH_DONG_BO
    {
        [Key]
        public decimal EHEALTH_CAU_HINH_DONG_BO_ID { get; set; }
        public Nullable<decimal> DIA_PHUONG_ID { get; set; }
        public Nullable<byte> CAP { get; set; }
        public Nullable<decimal> TYPE { get; set; }
    }
}
