/*
 * Maps a TCMR.DANH_SACH_TRE_TIEM row linking one DOI_TUONG_ID to a KE_HOACH_TIEM_CHI_TIET_ID, with
 * THOI_GIAN_TIEM, status, DA_MOI_TIEM and appointment fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DANH_SACH_TRE_TIEM", Schema = "TCMR")]

    public class DANH_SACH_TRE_TIEM
    {
        [Key]
        public decimal DANH_SACH_TRE_TIEM_ID { get; set; }
        public decimal KE_HOACH_TIEM_CHI_TIET_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        /// <summary>
        /// THOI_GIAN_TIEM is a non-nullable short, so leaving it unset saves 0.
        /// </summary>
        public short THOI_GIAN_TIEM { get; set; }
        /// <summary>
        /// IS_ACTIVE is a nullable decimal here, while DANH_SACH_TRE_DINH_DUONG uses a nullable
        /// short.
        /// </summary>
        public Nullable<decimal> IS_ACTIVE { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        public Nullable<decimal> DA_MOI_TIEM { get; set; }
        public Nullable<System.DateTime> THOI_GIAN_MOI_TIEM { get; set; }
        public Nullable<short> LOAI_DOI_TUONG { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_GIO_HEN_TIEM { get; set; }
        public Nullable<short> LOAI_GIO_HEN_TIEM { get; set; }
    }
}
