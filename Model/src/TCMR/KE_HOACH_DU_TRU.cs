/*
 * Holds one supply-request plan header: who created and last edited it, the facility, proposal
 * date, covered period, status, approver and rejection reason, with KE_HOACH_DU_TRU_ID as its key.
 * Detail lines in KE_HOACH_DU_TRU_CHI_TIET point back to it through their own KE_HOACH_DU_TRU_ID.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KE_HOACH_DU_TRU
    {
        [Key]
        public decimal KE_HOACH_DU_TRU_ID { get; set; }
        public string MA_DU_TRU { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        /// <summary>
        /// IS_ACTIVE is a byte here but a short in most other tables.
        /// </summary>
        public Nullable<byte> IS_ACTIVE { get; set; }
        public string GHI_CHU { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public Nullable<System.DateTime> NGAY_DE_XUAT { get; set; }
        /// <summary>
        /// TU_NGAY and DEN_NGAY are separate nullable dates, so nothing here requires both to be
        /// set or TU_NGAY to come first.
        /// </summary>
        public Nullable<System.DateTime> TU_NGAY { get; set; }
        public Nullable<System.DateTime> DEN_NGAY { get; set; }
        public Nullable<decimal> TRANG_THAI { get; set; }
        public Nullable<decimal> NGUOI_PHE_DUYET { get; set; }
        public string LY_DO_TU_CHOI { get; set; }
    }
}
