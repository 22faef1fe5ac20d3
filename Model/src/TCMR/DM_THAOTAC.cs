/*
 * Entity row keyed by an int DM_THAOTAC_ID with two navigation collections, VAITRO_THAOTAC and
 * VAITRO_THAOTAC_COVID. Its DM_CHUCNANG_ID column has no matching navigation property.
 */
namespace Model.TCMR
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DM_THAOTAC
    {
        /// <summary>
        /// Empty HashSets let callers add to either collection on a new instance without a null
        /// check.
        /// </summary>
        public DM_THAOTAC()
        {
            this.VAITRO_THAOTAC = new HashSet<VAITRO_THAOTAC>();
            this.VAITRO_THAOTAC_COVID = new HashSet<VAITRO_THAOTAC_COVID>();
        }
    
        [Key]
        public int DM_THAOTAC_ID { get; set; }
        public string THAOTAC { get; set; }
        public string TEN_THAOTAC { get; set; }
        public Nullable<short> TRANGTHAI { get; set; }
        public Nullable<System.DateTime> NGAYTAO { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        /// <summary>
        /// Nullable short, the same type as the DM_CHUCNANG_ID key of DM_CHUCNANG, so comparing
        /// them needs no conversion. A null value matches no row.
        /// </summary>
        public Nullable<short> DM_CHUCNANG_ID { get; set; }
        public string NGUOITAO { get; set; }
        public string NGUOISUA { get; set; }
        public string MENU_LINK { get; set; }
        public Nullable<short> TT_HIENTHI { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
        public Nullable<short> IS_MENU { get; set; }
        public string RESOURCE_KEY { get; set; }
    
        public virtual ICollection<VAITRO_THAOTAC> VAITRO_THAOTAC { get; set; }
        public virtual ICollection<VAITRO_THAOTAC_COVID> VAITRO_THAOTAC_COVID { get; set; }
    }
}
