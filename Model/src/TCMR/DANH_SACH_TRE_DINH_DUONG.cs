/*
 * Maps a TCMR.DANH_SACH_TRE_DINH_DUONG row linking one DOI_TUONG_ID to a KE_HOACH_DINH_DUONG_ID.
 * It holds status, DA_MOI_TIEM and appointment fields, mirroring most columns of
 * DANH_SACH_TRE_TIEM.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DANH_SACH_TRE_DINH_DUONG", Schema = "TCMR")]

    public class DANH_SACH_TRE_DINH_DUONG
    {
        [Key]
        public decimal DANH_SACH_TRE_DINH_DUONG_ID { get; set; }
        /// <summary>
        /// Both ids are non-nullable decimals, so an unset new object saves 0 for each rather than
        /// null.
        /// </summary>
        public decimal KE_HOACH_DINH_DUONG_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        public Nullable<short> LOAI_DOI_TUONG { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<decimal> DA_MOI_TIEM { get; set; }
        public Nullable<System.DateTime> THOI_GIAN_MOI_TIEM { get; set; }
        /// <summary>
        /// THOI_GIAN_TIEM is nullable here but required in DANH_SACH_TRE_TIEM.
        /// </summary>
        public Nullable<short> THOI_GIAN_TIEM { get; set; }
        public Nullable<System.DateTime> NGAY_GIO_HEN_TIEM { get; set; }
        public Nullable<short> LOAI_GIO_HEN_TIEM { get; set; }
    }
}
