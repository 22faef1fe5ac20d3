/*
 * Holds one record as a partial class of properties; besides the key, GIAO_DICH_ID, VAT_TU_ID and
 * SO_LUONG are required value types, and the rest may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class GIAO_DICH_VAT_TU
    {
        [Key]
        public decimal GIAO_DICH_VAT_TU_ID { get; set; }
        /// <summary>
        /// Same name and decimal type as the key of GIAO_DICH.
        /// </summary>
        public decimal GIAO_DICH_ID { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public string SO_LO { get; set; }
        /// <summary>
        /// SO_LUONG is a non-nullable decimal and reads 0 if never set; DON_GIA next to it may be
        /// null.
        /// </summary>
        public decimal SO_LUONG { get; set; }
        public Nullable<decimal> DON_GIA { get; set; }
        public Nullable<short> CHI_THI_DONG_BANG_ID { get; set; }
        public Nullable<short> CHI_THI_NHIET_DO_ID { get; set; }
        public Nullable<System.DateTime> NGAY_SAN_XUAT { get; set; }
        /// <summary>
        /// HAN_DUNG is nullable here, unlike the non-nullable HAN_DUNG of GIAO_DICH_NHAP_SOLO.
        /// </summary>
        public Nullable<System.DateTime> HAN_DUNG { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<decimal> NHA_SAN_XUAT_ID { get; set; }
        public Nullable<decimal> NHA_CUNG_CAP_ID { get; set; }
        public Nullable<short> NGUON_CUNG_CAP_ID { get; set; }
        public string SO_DANG_KY { get; set; }
        /// <summary>
        /// SOLONHAP_ID is a nullable decimal of the same type as the key of GIAO_DICH_NHAP_SOLO.
        /// </summary>
        public Nullable<decimal> SOLONHAP_ID { get; set; }
    }
}
