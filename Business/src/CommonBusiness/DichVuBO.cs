/*
 * Mutable record combining a row's prices, counts, status and audit fields with extra per-detail
 * fields and a list of DICH_VU_CHI_TIET model rows. Price-like values are nullable decimals and
 * counts are nullable ints, so each may be absent independently.
 */
using Model.TCMR;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class DichVuBO
    {
        public Decimal DICH_VU_ID { get; set; }
        public String MA_DICH_VU { get; set; }
        public String TEN_DICH_VU { get; set; }
        public String MO_TA { get; set; }
        public Decimal? PHI_DICH_VU { get; set; }
        public Int32? SO_TIN_NHAN { get; set; }
        public Int32? THOI_GIAN_NHAN { get; set; }
        public Decimal? LOAI_DICH_VU { get; set; }
        public Decimal? GIA_BAN { get; set; }
        public Int16? IS_ACTIVE { get; set; }
        /// <summary>
        /// LOI_NHUAN is stored on its own; nothing here computes it from GIA_BAN or PHI_DICH_VU.
        /// </summary>
        public Decimal? LOI_NHUAN { get; set; }

        public DateTime? NGAY_SUA { get; set; }
        public DateTime? NGAY_TAO { get; set; }
        public String NGUOI_SUA { get; set; }
        public String NGUOI_TAO { get; set; }

        // Them truong de dap ung chuc nang dac biet TCMR.
        public Decimal? DICH_VU_CHI_TIET_ID { get; set; }

        public String TEN_VAC_XIN { get; set; }

        public String KHANG_NGUYEN { get; set; }

        public Int16? THU_TU_MUI_TIEM { get; set; }

        /// <summary>
        /// TUOI_TIEM and DON_VI_TUOI_TIEM are separate nullable values, so either can be set
        /// without the other.
        /// </summary>
        public Int32? TUOI_TIEM { get; set; }
        public Int16? DON_VI_TUOI_TIEM { get; set; }

        public Int32? VAC_XIN_ID { get; set; }
  
        /// <summary>
        /// The list is null until assigned, so callers must check it before enumerating.
        /// </summary>
        public List<DICH_VU_CHI_TIET> LIST_DICH_VU_CHI_TIET { get; set; }
    }
}
