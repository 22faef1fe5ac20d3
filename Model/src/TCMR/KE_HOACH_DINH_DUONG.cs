/*
 * Holds one record as a partial class keyed by a decimal; apart from the key, every property is
 * nullable or a string.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KE_HOACH_DINH_DUONG
    {
        [Key]
        public decimal KE_HOACH_DINH_DUONG_ID { get; set; }
        public Nullable<System.DateTime> NGAY_BAT_DAU { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public string DIA_DIEM { get; set; }
        /// <summary>
        /// NGAY_SINH_TU_NGAY and NGAY_SINH_TOI_NGAY are strings rather than DateTime, so the class
        /// does no date parsing or format check and accepts any text.
        /// </summary>
        public string NGAY_SINH_TU_NGAY { get; set; }
        public string NGAY_SINH_TOI_NGAY { get; set; }
        public string NGUOI_KY_THU_MOI { get; set; }
        public Nullable<decimal> TRANG_THAI { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }

    }
}
