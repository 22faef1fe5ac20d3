/*
 * Holds one record as a partial class of auto-properties; unlike the nullable audit fields,
 * several columns here are plain value types that always hold a value.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class GIAO_DICH_NHAP_SOLO
    {
        [Key]
        public decimal SOLONHAP_ID { get; set; }
        public string SO_LO { get; set; }
        public Nullable<System.DateTime> NGAY_SAN_XUAT { get; set; }
        /// <summary>
        /// HAN_DUNG is a non-nullable DateTime, so an unset value reads as DateTime.MinValue, not
        /// null; NGAY_SAN_XUAT just above it may be null.
        /// </summary>
        public System.DateTime HAN_DUNG { get; set; }
        public decimal NHA_SAN_XUAT_ID { get; set; }
        public Nullable<decimal> NHA_CUNG_CAP_ID { get; set; }
        public Nullable<decimal> NGUON_CUNG_CAP_ID { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public System.DateTime NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        /// <summary>
        /// IS_ACTIVE is a plain short here and reads 0 when not set, while NGUOI_SUA and NGAY_SUA
        /// around it stay nullable.
        /// </summary>
        public short IS_ACTIVE { get; set; }
        public Nullable<decimal> VUNG_MIEN_ID { get; set; }
        public Nullable<decimal> TINH_ID { get; set; }
        public Nullable<decimal> HUYEN_ID { get; set; }
        public Nullable<decimal> XA_ID { get; set; }
        /// <summary>
        /// KHO_ID, CO_SO_ID, GIAO_DICH_NHAP_ID and VAT_TU_ID are non-nullable decimals, so each
        /// reads 0 rather than null when unassigned.
        /// </summary>
        public decimal KHO_ID { get; set; }
        public decimal CO_SO_ID { get; set; }
        public decimal GIAO_DICH_NHAP_ID { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public string SO_DANG_KY { get; set; }
    }
}
