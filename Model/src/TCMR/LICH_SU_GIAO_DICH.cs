/*
 * Holds one record as plain properties keyed by LICH_SU_GIAO_DICH_ID; every other member is
 * nullable, so any of them may be left empty.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_GIAO_DICH
    {
        [Key]
        public decimal LICH_SU_GIAO_DICH_ID { get; set; }
        public Nullable<decimal> GIAO_DICH_ID { get; set; }
        public Nullable<short> TRANG_THAI_GIAO_DICH_ID { get; set; }
        public Nullable<System.DateTime> NGAY_GIAO_DICH { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        /// <summary>
        /// Both this and GIAO_DICH_XUAT_ID are nullable and independent; the class does not require
        /// that exactly one of them be set.
        /// </summary>
        public Nullable<decimal> GIAO_DICH_NHAP_ID { get; set; }
        public Nullable<decimal> GIAO_DICH_XUAT_ID { get; set; }
        public Nullable<decimal> LOAI_GIAO_DICH { get; set; }
    }
}
