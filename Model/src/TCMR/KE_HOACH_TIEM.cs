/*
 * Holds one record keyed by a decimal; besides the key, SO_NGAY_TIEM is its only non-nullable
 * property.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KE_HOACH_TIEM
    {
        [Key]
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public Nullable<System.DateTime> NGAY_BAT_DAU { get; set; }
        /// <summary>
        /// SO_NGAY_TIEM is a short, so it ranges from -32768 to 32767 and reads 0 when unset; the
        /// class itself sets no lower bound.
        /// </summary>
        public short SO_NGAY_TIEM { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public Nullable<decimal> NGUOI_KY_THU_MOI { get; set; }
        public Nullable<decimal> IS_ACTIVE { get; set; }
        public Nullable<short> DONE { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> LOAI_KE_HOACH { get; set; }
        public string DIA_DIEM_TIEM { get; set; }
        /// <summary>
        /// As in KE_HOACH_DINH_DUONG, these two are plain strings with no date check.
        /// </summary>
        public string NGAY_SINH_TU_NGAY { get; set; }
        public string NGAY_SINH_TOI_NGAY { get; set; }
        public Nullable<short> HINH_THUC_TIEM_CHUNG { get; set; }
    }

}
