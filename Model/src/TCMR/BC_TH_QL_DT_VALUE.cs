/*
 * Maps a TCMR.BC_TH_QL_DT_VALUE row, one CODE with a numeric VALUE_TH, attached to a BC_TH_QL_DT
 * header through BC_TH_QL_DT_ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("BC_TH_QL_DT_VALUE", Schema = "TCMR")]
    public class BC_TH_QL_DT_VALUE
    {
        /// <summary>
        /// The key name does not follow the Id naming convention, so only this attribute makes
        /// Entity Framework treat BC_TH_QL_DT_VALUE1 as the primary key.
        /// </summary>
        [Key]
        public decimal BC_TH_QL_DT_VALUE1 { get; set; }
        /// <summary>
        /// NGAY_TONG_HOP is a decimal, not a date.
        /// </summary>
        public Nullable<decimal> NGAY_TONG_HOP { get; set; }
        public string CODE { get; set; }
        public Nullable<decimal> VALUE_TH { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public string NGUOI_TAO { get; set; }
        public Nullable<decimal> BC_TH_QL_DT_ID { get; set; }
    }
}
