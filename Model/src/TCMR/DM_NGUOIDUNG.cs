/*
 * Entity row keyed by a decimal DM_NGUOIDUNG_ID that owns a collection of DM_NGUOIDUNG_API rows.
 * Those rows point back through NGUOIDUNG_ID, which has the same decimal type.
 */
namespace Model.TCMR
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DM_NGUOIDUNG
    {
        /// <summary>
        /// Starts DM_NGUOIDUNG_API as an empty HashSet, so rows can be added to a new instance
        /// without a null check.
        /// </summary>
        public DM_NGUOIDUNG()
        {
            this.DM_NGUOIDUNG_API = new HashSet<DM_NGUOIDUNG_API>();
        }
    
        [Key]
        public decimal DM_NGUOIDUNG_ID { get; set; }
        public string TENDANGNHAP { get; set; }
        public string MATKHAU { get; set; }
        public string MAHOA_MK { get; set; }
        public Nullable<short> TRANGTHAI { get; set; }
        public Nullable<System.DateTime> NGAYTAO { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        public string NGUOITAO { get; set; }
        public string DIENTHOAI { get; set; }
        /// <summary>
        /// Same short type as the DM_VAITRO_ID key of DM_VAITRO. No navigation property is
        /// declared, so any link between the two is made in queries.
        /// </summary>
        public Nullable<short> DM_VAITRO_ID { get; set; }
        public string NGUOISUA { get; set; }
        public Nullable<int> COSO_ID { get; set; }
        public string EMAIL { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string THUAT_TOAN { get; set; }
        public string CAS_ID { get; set; }
        public Nullable<System.DateTime> LAST_LOGIN_DATE { get; set; }
        public Nullable<short> DOI_MAT_KHAU { get; set; }
        public Nullable<short> PHANQUYEN_API { get; set; }
    
        public virtual ICollection<DM_NGUOIDUNG_API> DM_NGUOIDUNG_API { get; set; }
    }
}
