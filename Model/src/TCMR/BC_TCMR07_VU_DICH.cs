/*
 * Keyed header record for a BENH_TRUYEN_NHIEM_ID, TEN_BENH and ICD10 at a given THANG and NAM,
 * with optional XA_ID, HUYEN_ID and TINH_ID and audit fields for creating, editing and sending.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Báo cáo vụ dịch
    /// </summary>
    public class BC_TCMR07_VU_DICH
    {
        [Key]
        public decimal BAO_CAO_ID { get; set; }

        public short THANG { get; set; }

        public short NAM { get; set; }

        public Nullable<decimal> XA_ID { get; set; }

        public Nullable<decimal> HUYEN_ID { get; set; }

        public Nullable<decimal> TINH_ID { get; set; }

        /// <summary>
        /// CAP, TRANG_THAI and IS_ACTIVE are required shorts here that read as 0 when unset, while
        /// BC_TCMR04_TIEM_UV makes the same fields nullable, so code shared by both header types
        /// must handle both forms.
        /// </summary>
        public short CAP { get; set; }

        public Nullable<int> BENH_TRUYEN_NHIEM_ID { get; set; }

        public string TEN_BENH { get; set; }

        public string ICD10 { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }

        public Nullable<DateTime> NGAY_GUI { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        public Nullable<decimal> NGUOI_GUI { get; set; }

        public short TRANG_THAI { get; set; }

        public short IS_ACTIVE { get; set; }
    }
}
