/*
 * Keyed header record that places a report by THANG and NAM, optional XA_ID, HUYEN_ID and TINH_ID,
 * and a nullable CAP, with audit fields for creating, editing and sending. It also carries a
 * single VACXIN_ID, TEN_VAC_XIN and DOT, plus the short-typed NHOM_COSOTIEMCHUNG and LOAI_DICH_VU
 * values.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BC_TCCOVID_HN
    {
        [Key]
        public decimal BAO_CAO_ID { get; set; }

        public short THANG { get; set; }

        public short NAM { get; set; }

        public Nullable<decimal> XA_ID { get; set; }

        public Nullable<decimal> HUYEN_ID { get; set; }

        public Nullable<decimal> TINH_ID { get; set; }

        public Nullable<short> CAP { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }

        public Nullable<DateTime> NGAY_GUI { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        public Nullable<decimal> NGUOI_GUI { get; set; }

        public Nullable<short> TRANG_THAI { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }

        /// <summary>
        /// NGAY is a nullable decimal rather than a DateTime, so it cannot be compared with
        /// NGAY_TAO or NGAY_SUA without a conversion.
        /// </summary>
        public Nullable<decimal> NGAY { get; set; }

        public Nullable<decimal> VACXIN_ID { get; set; }

        public string TEN_VAC_XIN { get; set; }

        public Nullable<short> DOT { get; set; }

        public Nullable<short> NHOM_COSOTIEMCHUNG { get; set; }

        public Nullable<short> LOAI_DICH_VU { get; set; }
    }
}
