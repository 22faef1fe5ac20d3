/*
 * Maps one line of a supply-request plan: an item, its requested and approved quantities and audit
 * columns, tied to a header through KE_HOACH_DU_TRU_ID.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KE_HOACH_DU_TRU_CHI_TIET
    {
        [Key]
        public decimal KE_HOACH_DU_TRU_CHI_TIET_ID { get; set; }
        /// <summary>
        /// The link to the header is nullable here, so a detail row can exist without a plan,
        /// whereas KE_HOACH_VAC_XIN_CHI_TIET requires its plan id.
        /// </summary>
        public Nullable<decimal> KE_HOACH_DU_TRU_ID { get; set; }
        public Nullable<decimal> VAT_TU_ID { get; set; }
        public Nullable<decimal> SO_LUONG_DE_XUAT { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<byte> IS_ACTIVE { get; set; }
        public string GHI_CHU { get; set; }
        /// <summary>
        /// SO_LUONG_PHE_DUYET is held apart from SO_LUONG_DE_XUAT, so the approved quantity can
        /// differ from the requested one.
        /// </summary>
        public Nullable<decimal> SO_LUONG_PHE_DUYET { get; set; }
    }
}
