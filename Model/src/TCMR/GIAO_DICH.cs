/*
 * Holds one record as a partial class of settable properties with no logic of its own; other
 * partial declarations of GIAO_DICH can add members to it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class GIAO_DICH
    {
        /// <summary>
        /// [Key] marks GIAO_DICH_ID as the identity; as a non-nullable decimal it reads 0 until
        /// assigned.
        /// </summary>
        [Key]
        public decimal GIAO_DICH_ID { get; set; }
        /// <summary>
        /// Every property after the key is a Nullable&lt;T&gt; or a string, so each may be left
        /// null; only the key must always carry a value.
        /// </summary>
        public Nullable<decimal> LOAI_GIAO_DICH { get; set; }
        public string MA_GIAO_DICH { get; set; }
        public Nullable<System.DateTime> NGAY_GIAO_DICH { get; set; }
        public Nullable<decimal> NGUOI_XUAT { get; set; }
        public Nullable<decimal> NGUOI_NHAP { get; set; }
        public Nullable<decimal> KHO_XUAT { get; set; }
        public Nullable<decimal> KHO_NHAP { get; set; }
        public Nullable<decimal> NGUON_GIAO_DICH_ID { get; set; }
        public Nullable<int> NHA_CUNG_CAP_ID { get; set; }
        public Nullable<short> TRANG_THAI_GIAO_DICH_ID { get; set; }
        public string GHI_CHU { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string CAN_BO_NHAP { get; set; }
        public string CAN_BO_XUAT { get; set; }
        public string MA_GIAO_DICH_EN { get; set; }
    }
}
