/*
 * Holds one record keyed by a decimal; KHO_ID, VAT_TU_ID and SO_LUONG are required value types,
 * and the rest are nullable or strings.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KHO_CHI_TIET
    {
        [Key]
        public decimal KHO_CHI_TIET_ID { get; set; }
        public decimal KHO_ID { get; set; }
        /// <summary>
        /// VAT_TU_ID is an int here, whereas GIAO_DICH_VAT_TU and GIAO_DICH_NHAP_SOLO store
        /// VAT_TU_ID as decimal.
        /// </summary>
        public int VAT_TU_ID { get; set; }
        public Nullable<decimal> NHA_CUNG_CAP_ID { get; set; }
        public Nullable<decimal> NHA_SAN_XUAT_ID { get; set; }
        public Nullable<short> NGUON_CUNG_CAP_ID { get; set; }
        /// <summary>
        /// SO_LUONG is non-nullable and reads 0 when unset; nothing in the class stops it from
        /// going negative.
        /// </summary>
        public decimal SO_LUONG { get; set; }
        public Nullable<decimal> DON_GIA { get; set; }
        public string SO_LO { get; set; }
        public Nullable<System.DateTime> HAN_DUNG { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public Nullable<decimal> SOLONHAP_ID { get; set; }

    }
}
