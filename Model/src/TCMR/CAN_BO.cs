/*
 * Maps a TCMR.CAN_BO row. It holds TEN_CAN_BO linked to a CO_SO_ID, CHUC_VU and
 * TRINH_DO_CHUYEN_MON_ID codes, a phone number, ANH_CHU_KY as a string, and creation and edit
 * audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CAN_BO", Schema = "TCMR")]
    public class CAN_BO
    {
        [Key]
        public decimal CAN_BO_ID { get; set; }
        public string TEN_CAN_BO { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        /// <summary>
        /// CHUC_VU is a short, the same type as the key of the CHUC_VU table.
        /// </summary>
        public Nullable<short> CHUC_VU { get; set; }
        public string GHI_CHU { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public string ANH_CHU_KY { get; set; }
        /// <summary>
        /// IS_ACTIVE is a nullable decimal here but a nullable short in many other entities, so
        /// shared filters must allow for both types.
        /// </summary>
        public Nullable<decimal> IS_ACTIVE { get; set; }
        public Nullable<short> TRINH_DO_CHUYEN_MON_ID { get; set; }
        public string DIENTHOAI { get; set; }
    }
}
