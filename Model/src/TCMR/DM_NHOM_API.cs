/*
 * Entity row keyed by an int NHOM_ID that owns a collection of DM_API rows. The constructor starts
 * that collection as an empty HashSet, so rows can be added before saving.
 */
namespace Model.TCMR
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DM_NHOM_API
    {
        public DM_NHOM_API()
        {
            this.DM_API = new HashSet<DM_API>();
        }
    
        [Key]
        public int NHOM_ID { get; set; }
        public string TEN_NHOM { get; set; }
        public short LOAI_NHOM { get; set; }
        public short IS_ACTIVE { get; set; }
        public System.DateTime NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        /// <summary>
        /// These hold decimals, unlike the string NGUOITAO and NGUOISUA columns in DM_NGUOIDUNG.
        /// </summary>
        public Nullable<decimal> NGUOITAO { get; set; }
        public Nullable<decimal> NGUOISUA { get; set; }
    
        public virtual ICollection<DM_API> DM_API { get; set; }
    }
}
