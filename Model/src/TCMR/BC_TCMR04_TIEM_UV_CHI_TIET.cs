/*
 * Keyed detail row tied to a header by a required BAO_CAO_ID and to a place by a required
 * DIA_PHUONG_ID, TEN_DIA_PHUONG and CAP. It holds nullable int counts in the PNCT_, PNKCT_, CHET_,
 * UVSS_ and PUSTC_ groups.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BC_TCMR04_TIEM_UV_CHI_TIET
    {
        [Key]
        public decimal BAO_CAO_CHI_TIET_ID { get; set; }

        public decimal BAO_CAO_ID { get; set; }

        public decimal DIA_PHUONG_ID { get; set; }

        public string TEN_DIA_PHUONG { get; set; }

        /// <summary>
        /// CAP is a required short here and defaults to 0 when not set, unlike the nullable CAP on
        /// the header class BC_TCMR04_TIEM_UV.
        /// </summary>
        public short CAP { get; set; }

        public Nullable<int> PNCT_SO_DOI_TUONG { get; set; }

        /// <summary>
        /// PNCT_ has five UV fields and PNKCT_ has three, and each of these eight has a _QUAN_LY
        /// counterpart at the end of the class. The two sets are separate properties, and nothing
        /// keeps them in step.
        /// </summary>
        public Nullable<int> PNCT_UV1 { get; set; }

        public Nullable<int> PNCT_UV2 { get; set; }

        public Nullable<int> PNCT_UV3 { get; set; }

        public Nullable<int> PNCT_UV4 { get; set; }

        public Nullable<int> PNCT_UV5 { get; set; }

        public Nullable<int> PNKCT_SO_DOI_TUONG { get; set; }

        public Nullable<int> PNKCT_UV1 { get; set; }

        public Nullable<int> PNKCT_UV2 { get; set; }

        public Nullable<int> PNKCT_UV3 { get; set; }

        public Nullable<int> CHET_SO_SINH_TONG { get; set; }

        public Nullable<int> CHET_SO_SINH_DIEU_TRA { get; set; }

        public Nullable<int> UVSS_MAC { get; set; }

        public Nullable<int> UVSS_DIEU_TRA { get; set; }

        public Nullable<int> UVSS_CHET { get; set; }

        public Nullable<int> PUSTC_NHE { get; set; }

        public Nullable<int> PUSTC_NANG { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }

        public Nullable<int> PNCT_UV1_QUAN_LY { get; set; }

        public Nullable<int> PNCT_UV2_QUAN_LY { get; set; }

        public Nullable<int> PNCT_UV3_QUAN_LY { get; set; }

        public Nullable<int> PNCT_UV4_QUAN_LY { get; set; }

        public Nullable<int> PNCT_UV5_QUAN_LY { get; set; }

        public Nullable<int> PNKCT_UV1_QUAN_LY { get; set; }

        public Nullable<int> PNKCT_UV2_QUAN_LY { get; set; }

        public Nullable<int> PNKCT_UV3_QUAN_LY { get; set; }
    }
}
