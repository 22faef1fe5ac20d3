/*
 * Holds one record whose short key HINH_THUC_TIEM1 is marked by [Key], plus a description string
 * and a nullable flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class HINH_THUC_TIEM
    {
        [Key]
        public short HINH_THUC_TIEM1 { get; set; }
        public string MO_TA { get; set; }
        public Nullable<decimal> IS_ACTIVE { get; set; }
    }

}
