/*
 * Holds one vaccine plan header for a locality and year, with its status, approver, rejection
 * reason and audit columns; its detail rows in KE_HOACH_VAC_XIN_CHI_TIET carry this row's
 * KE_HOACH_VAC_XIN_ID.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KE_HOACH_VAC_XIN
    {
        [Key]
        public decimal KE_HOACH_VAC_XIN_ID { get; set; }
        public Nullable<decimal> DIA_PHUONG_ID { get; set; }
        /// <summary>
        /// NAM is the year as a nullable decimal.
        /// </summary>
        public Nullable<decimal> NAM { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public string LY_DO_TU_CHOI { get; set; }
        /// <summary>
        /// TRANG_THAI is a short here but a decimal in KE_HOACH_DU_TRU, so status values shared
        /// between the two plan kinds need converting.
        /// </summary>
        public Nullable<short> TRANG_THAI { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public Nullable<decimal> NGUOI_PHE_DUYET { get; set; }

    }
}
