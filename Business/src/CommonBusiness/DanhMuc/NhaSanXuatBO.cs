/*
 * One record's fields with no logic. Most audit and reference fields are Nullable, so rows with
 * missing values map to null.
 */
using System;

namespace Business.CommonBusiness.DanhMuc
{
    public class NhaSanXuatBO
    {
        public string GHI_CHU { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<DateTime> NGAY_SUA { get; set; }
        public Nullable<DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public decimal NHA_SAN_XUAT_ID { get; set; }
        public Nullable<short> QUOC_GIA_ID { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        /// <summary>
        /// TEN_QUOC_GIA is a separate string next to QUOC_GIA_ID, and nothing here keeps the two
        /// consistent.
        /// </summary>
        public string TEN_QUOC_GIA { get; set; }
    }
}
