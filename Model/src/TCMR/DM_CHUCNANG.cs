/*
 * Entity Framework entity keyed by a short DM_CHUCNANG_ID. It holds scalar columns plus two
 * navigation collections, VAITRO_CHUCNANG and VAITRO_CHUCNANG_COVID.
 */
namespace Model.TCMR
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DM_CHUCNANG
    {
        /// <summary>
        /// Starts both collections as empty HashSets, so rows can be added to a new instance before
        /// it is saved. The setters are public, so a caller can still replace a collection with
        /// null.
        /// </summary>
        public DM_CHUCNANG()
        {
            this.VAITRO_CHUCNANG = new HashSet<VAITRO_CHUCNANG>();
            this.VAITRO_CHUCNANG_COVID = new HashSet<VAITRO_CHUCNANG_COVID>();
        }
    
        [Key]
        public short DM_CHUCNANG_ID { get; set; }
        public string MA_CHUCNANG { get; set; }
        public string TEN_CHUCNANG { get; set; }
        public Nullable<short> TRANGTHAI { get; set; }
        public Nullable<System.DateTime> NGAYTAO { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        public Nullable<int> CHUCNANG_CHA { get; set; }
        public string URL { get; set; }
        public Nullable<short> TT_HIENTHI { get; set; }
        public string NGUOITAO { get; set; }
        public string NGUOISUA { get; set; }
        public Nullable<short> IS_HIDDEN { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
        public string RESOURCE_KEY { get; set; }
        public string ICON { get; set; }
    
        /// <summary>
        /// Virtual so that Entity Framework proxies can override it to load the rows lazily.
        /// </summary>
        public virtual ICollection<VAITRO_CHUCNANG> VAITRO_CHUCNANG { get; set; }
        public virtual ICollection<VAITRO_CHUCNANG_COVID> VAITRO_CHUCNANG_COVID { get; set; }
    }
}
