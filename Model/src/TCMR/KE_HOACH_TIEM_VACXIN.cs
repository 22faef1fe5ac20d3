/*
 * Holds one record pairing a nullable int VACXIN_ID with a nullable decimal KE_HOACH_TIEM_ID,
 * keyed by its own decimal id.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KE_HOACH_TIEM_VACXIN
    {
        [Key]
        public decimal KE_HOACH_VACXIN_ID { get; set; }
        public Nullable<int> VACXIN_ID { get; set; }
        public Nullable<decimal> KE_HOACH_TIEM_ID { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
    }

}
