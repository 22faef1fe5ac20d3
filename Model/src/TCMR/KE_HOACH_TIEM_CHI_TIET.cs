/*
 * Holds one record keyed by a decimal, with a required day order, date and KE_HOACH_TIEM_ID, whose
 * decimal type matches the key of KE_HOACH_TIEM.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KE_HOACH_TIEM_CHI_TIET
    {
        [Key]
        public decimal KE_HOACH_TIEM_CHI_TIET_ID { get; set; }
        public short THU_TU_NGAY_TIEM { get; set; }
        public Nullable<int> TONG_SO_TRE { get; set; }
        /// <summary>
        /// Nothing here ties TONG_SO_TRE_SANG plus TONG_SO_TRE_CHIEU to TONG_SO_TRE; all three are
        /// set independently and may be null.
        /// </summary>
        public Nullable<int> TONG_SO_TRE_SANG { get; set; }
        public Nullable<int> TONG_SO_TRE_CHIEU { get; set; }
        public System.DateTime NGAY_DU_DINH_TIEM { get; set; }
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
