/*
 * Holds one row per DIA_PHUONG_ID, with its name and CAP, followed by blocks of counters. Each
 * counter block has a base count and numbered fields, and every numbered field has a _QUAN_LY
 * twin.
 */
using System;

namespace Business.CommonBusiness
{
    public class BC_TCMR04_TIEM_UV_BO
    {
        public Decimal? DIA_PHUONG_ID { get; set; }
        public String TEN_DIA_PHUONG { get; set; }
        public Int32? CAP { get; set; }

        /// <summary>
        /// The PNCT block has SO_DOI_TUONG plus UV1 to UV5, each with a _QUAN_LY twin, for 11
        /// fields in all.
        /// </summary>
        public Decimal PNCT_SO_DOI_TUONG { get; set; }
        public Decimal PNCT_UV1 { get; set; }
        public Decimal PNCT_UV1_QUAN_LY { get; set; }
        public Decimal PNCT_UV2 { get; set; }
        public Decimal PNCT_UV2_QUAN_LY { get; set; }
        public Decimal PNCT_UV3 { get; set; }
        public Decimal PNCT_UV3_QUAN_LY { get; set; }
        public Decimal PNCT_UV4 { get; set; }
        public Decimal PNCT_UV4_QUAN_LY { get; set; }
        public Decimal PNCT_UV5 { get; set; }
        public Decimal PNCT_UV5_QUAN_LY { get; set; }

        /// <summary>
        /// The PNKCT block has the same layout but stops at UV3, giving 7 fields.
        /// </summary>
        public Decimal PNKCT_SO_DOI_TUONG { get; set; }
        public Decimal PNKCT_UV1 { get; set; }
        public Decimal PNKCT_UV1_QUAN_LY { get; set; }
        public Decimal PNKCT_UV2 { get; set; }
        public Decimal PNKCT_UV2_QUAN_LY { get; set; }
        public Decimal PNKCT_UV3 { get; set; }
        public Decimal PNKCT_UV3_QUAN_LY { get; set; }

        /// <summary>
        /// The CHET_SO_SINH and UVSS fields are nullable, so they can be absent rather than 0.
        /// Totals over them must handle null. The PUSTC pair below cannot be null.
        /// </summary>
        public Decimal? CHET_SO_SINH_TONG { get; set; }
        public Decimal? CHET_SO_SINH_DIEU_TRA { get; set; }

        public Decimal? UVSS_MAC { get; set; }
        public Decimal? UVSS_DIEU_TRA { get; set; }
        public Decimal? UVSS_CHET { get; set; }

        public Decimal PUSTC_NHE { get; set; }
        public Decimal PUSTC_NANG { get; set; }
    }
}
