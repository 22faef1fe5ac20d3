/*
 * Entity row with navigation properties to DM_API and DM_NGUOIDUNG.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class DM_NGUOIDUNG_API
    {
        [Key]
        public int NGUOIDUNG_API_ID { get; set; }
        public int API_ID { get; set; }
        public decimal NGUOIDUNG_ID { get; set; }
        public short IS_ACTIVE { get; set; }
        /// <summary>
        /// Not nullable, so an instance whose NGAY_TAO is never set holds DateTime.MinValue.
        /// </summary>
        public System.DateTime NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public decimal NGUOITAO { get; set; }
        public Nullable<decimal> NGUOISUA { get; set; }
    
        public virtual DM_API DM_API { get; set; }
        /// <summary>
        /// Binds this navigation to the NGUOIDUNG_ID column, a name that Entity Framework would not
        /// pair with it by convention.
        /// </summary>
        [ForeignKey("NGUOIDUNG_ID")]
        public virtual DM_NGUOIDUNG DM_NGUOIDUNG { get; set; }
    }
}
