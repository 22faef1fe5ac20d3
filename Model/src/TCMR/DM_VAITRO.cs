/*
 * Entity row keyed by a short DM_VAITRO_ID. It holds VAITRO_CHUCNANG and VAITRO_CHUCNANG_COVID
 * collections of the same element types that DM_CHUCNANG holds, and its constructor starts both as
 * empty HashSets.
 */
namespace Model.TCMR
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DM_VAITRO
    {
        public DM_VAITRO()
        {
            this.VAITRO_CHUCNANG = new HashSet<VAITRO_CHUCNANG>();
            this.VAITRO_CHUCNANG_COVID = new HashSet<VAITRO_CHUCNANG_COVID>();
        }
    
        [Key]
        public short DM_VAITRO_ID { get; set; }
        public string MA_VAITRO { get; set; }
        public string TEN_VAITRO { get; set; }
        public Nullable<short> TRANGTHAI { get; set; }
        public Nullable<System.DateTime> NGAYTAO { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        public string NGUOITAO { get; set; }
        public string NGUOISUA { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
        public Nullable<int> LOAI_HE_THONG { get; set; }
    
        /// <summary>
        /// Virtual so that Entity Framework proxies can load the rows on first access when lazy
        /// loading is on.
        /// </summary>
        public virtual ICollection<VAITRO_CHUCNANG> VAITRO_CHUCNANG { get; set; }
        public virtual ICollection<VAITRO_CHUCNANG_COVID> VAITRO_CHUCNANG_COVID { get; set; }
    }
}
