/*
 * Maps a TCMR.DM_API row with a code, a name, a link, a description, NHOM_ID and activity fields.
 * Two navigation properties reach its DM_NHOM_API and its DM_NGUOIDUNG_API rows.
 */
namespace Model.TCMR
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;
    
    [Table("DM_API", Schema = "TCMR")]
    public class DM_API
    {
        /// <summary>
        /// Starting the collection as an empty HashSet lets callers add DM_NGUOIDUNG_API items to a
        /// new object without a null check.
        /// </summary>
        public DM_API()
        {
            this.DM_NGUOIDUNG_API = new HashSet<DM_NGUOIDUNG_API>();
        }
    
        [Key]
        public int API_ID { get; set; }
        public string MA_API { get; set; }
        public string TEN_API { get; set; }
        public string LINK_API { get; set; }
        public string MO_TA_API { get; set; }
        public int NHOM_ID { get; set; }
        public short IS_ACTIVE { get; set; }
        /// <summary>
        /// NGAY_TAO is non-nullable, so an unset new object carries DateTime.MinValue.
        /// </summary>
        public System.DateTime NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOITAO { get; set; }
        public Nullable<decimal> NGUOISUA { get; set; }
    
        /// <summary>
        /// Because these navigation properties are virtual, Entity Framework can create proxies
        /// that load them lazily when lazy loading is enabled.
        /// </summary>
        public virtual DM_NHOM_API DM_NHOM_API { get; set; }
        public virtual ICollection<DM_NGUOIDUNG_API> DM_NGUOIDUNG_API { get; set; }
    }
}
