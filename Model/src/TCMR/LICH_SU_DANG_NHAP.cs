/*
 * Holds one record as plain properties keyed by LICH_SU_DANG_NHAP_ID; the class does no checking
 * or transformation of any value assigned to it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_DANG_NHAP
    {
        [Key]
        public decimal LICH_SU_DANG_NHAP_ID { get; set; }
        public string MA_THIET_BI { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public string MAT_KHAU { get; set; }
        public Nullable<System.DateTime> THOI_GIAN_DANG_NHAP { get; set; }
        public Nullable<short> TRANG_THAI_DANG_NHAP { get; set; }
        public string IP_ADDRESS { get; set; }
    }
}
