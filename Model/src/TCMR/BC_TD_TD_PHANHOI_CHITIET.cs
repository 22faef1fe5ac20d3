/*
 * Keyed row that stores TONG_SO_ totals as nullable decimals next to an optional CO_SO_ID and
 * TEN_CO_SO. It also has optional decimal TINH_ID, HUYEN_ID, XA_ID, KHU_VUC, VAC_XIN_ID and
 * SO_MUI, and audit fields for creating and editing. Unlike the other CHI_TIET classes it has no
 * BAO_CAO_ID, so no header is named through that property.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BC_TD_TD_PHANHOI_CHITIET
    {
        [Key]
        public decimal BC_TD_TD_PHANHOI_CT_ID { get; set; }

        public Nullable<decimal> CO_SO_ID { get; set; }

        public string TEN_CO_SO { get; set; }

        public Nullable<decimal> TONG_SO_NAM_TIEM { get; set; }

        public Nullable<decimal> TONG_SO_NU_TIEM { get; set; }

        public Nullable<decimal> TONG_SO_NAM_PHAN_HOI { get; set; }

        public Nullable<decimal> TONG_SO_NU_PHAN_HOI { get; set; }

        public Nullable<decimal> TONG_SO_NGUOI_PHAN_UNG { get; set; }

        /// <summary>
        /// NGAY_TONG_HOP is a nullable decimal, not a DateTime, so date comparisons on it need a
        /// conversion first.
        /// </summary>
        public Nullable<decimal> NGAY_TONG_HOP { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        public Nullable<decimal> TINH_ID { get; set; }

        public Nullable<decimal> HUYEN_ID { get; set; }

        public Nullable<decimal> XA_ID { get; set; }

        public Nullable<decimal> KHU_VUC { get; set; }

        public Nullable<decimal> VAC_XIN_ID { get; set; }

        public Nullable<decimal> SO_MUI { get; set; }
    }
}
