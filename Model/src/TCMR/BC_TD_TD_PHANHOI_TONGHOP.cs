/*
 * Maps one row of the TCMR.BC_TD_TD_PHANHOI table to an object for Entity Framework. Besides the
 * key, it holds CO_SO_ID and TEN_CO_SO, male and female totals for TIEM and PHAN_HOI, a PHAN_UNG
 * total, the THANG, QUY and NAM period, area ids, VAC_XIN_ID and SO_MUI.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    /// <summary>
    /// The Table attribute picks the table, not the class name, so this class reads and writes
    /// BC_TD_TD_PHANHOI even though its name ends in _TONGHOP.
    /// </summary>
    [Table("BC_TD_TD_PHANHOI", Schema = "TCMR")]
    public class BC_TD_TD_PHANHOI_TONGHOP
    {
        [Key]
        public decimal BC_TD_TD_PHANHOI_ID { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public Nullable<decimal> TONG_SO_NAM_TIEM { get; set; }
        public Nullable<decimal> TONG_SO_NU_TIEM { get; set; }
        public Nullable<decimal> TONG_SO_NAM_PHAN_HOI { get; set; }
        public Nullable<decimal> TONG_SO_NU_PHAN_HOI { get; set; }
        public Nullable<decimal> TONG_SO_NGUOI_PHAN_UNG { get; set; }
        /// <summary>
        /// THANG, QUY and NAM are strings here, while BC_TIEM_CHUNG stores THANG and NAM as
        /// decimals, so comparing periods across the two needs a conversion.
        /// </summary>
        public string THANG { get; set; }
        public string QUY { get; set; }
        public string NAM { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<decimal> TINH_ID { get; set; }
        public Nullable<decimal> HUYEN_ID { get; set; }
        public Nullable<decimal> XA_ID { get; set; }
        public Nullable<decimal> KHU_VUC { get; set; }
        public Nullable<decimal> VAC_XIN_ID { get; set; }
        public Nullable<decimal> SO_MUI { get; set; }
    }
}
