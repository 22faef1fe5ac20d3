/*
 * Maps one requested item within a vaccine plan, holding the proposed and approved quantities side
 * by side with audit columns.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KE_HOACH_VAC_XIN_CHI_TIET
    {
        [Key]
        public decimal KE_HOACH_VAC_XIN_CHI_TIET_ID { get; set; }
        /// <summary>
        /// This column is non-nullable, so every detail row must belong to a plan.
        /// </summary>
        public decimal KE_HOACH_VAC_XIN_ID { get; set; }
        /// <summary>
        /// VAT_TU_ID and both quantities are nullable, so a row may name no item or carry no
        /// amount, and code summing them must handle null.
        /// </summary>
        public Nullable<decimal> VAT_TU_ID { get; set; }
        public Nullable<decimal> SO_LUONG_DE_XUAT { get; set; }
        public Nullable<decimal> SO_LUONG_PHE_DUYET { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public string GHI_CHU { get; set; }

    }
}
