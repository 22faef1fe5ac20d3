/*
 * Keyed detail row that names its header through a required plain decimal BAO_CAO_ID. It then
 * holds one vaccine's counts as nullable ints, plus a free-text GHI_CHU and a COSO_ID with its
 * name. No attribute here ties BAO_CAO_ID to another type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BC_TCCOVID_HN_CHI_TIET
    {
        [Key]
        public decimal BAO_CAO_CHI_TIET_ID { get; set; }

        public decimal BAO_CAO_ID { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        /// <summary>
        /// VACXIN_ID is a required int here, while BC_TCCOVID_HN stores it as a nullable decimal
        /// and spells its name field TEN_VAC_XIN, so copying between them needs a cast and a null
        /// check.
        /// </summary>
        public int VACXIN_ID { get; set; }

        public string TEN_VACXIN { get; set; }

        /// <summary>
        /// Adding Nullable&lt;int&gt; counts with + gives null when any part is null: 5 plus a null
        /// SDT_HT is null, so callers that need a total must treat null as 0 themselves.
        /// </summary>
        public Nullable<int> SDT_TN { get; set; }

        public Nullable<int> SDT_K_DYT { get; set; }

        public Nullable<int> SDT_HT { get; set; }

        public Nullable<int> SDT_CCD { get; set; }

        public Nullable<int> SDT_T_M1 { get; set; }

        public Nullable<int> SDT_T_M2 { get; set; }

        public Nullable<int> SO_VX_SUDUNG { get; set; }

        public Nullable<int> SO_VX_HUY { get; set; }

        public Nullable<int> SDT_PU_NHE { get; set; }

        public Nullable<int> SDT_PU_DAU_SUNG_TCT { get; set; }

        public Nullable<int> SDT_PU_NON { get; set; }

        public Nullable<int> SDT_PU_TC_DAUBUNG { get; set; }

        public Nullable<int> SDT_PU_SOT_TREN_39 { get; set; }

        public Nullable<int> SDT_PU_SOT_DUOI_39 { get; set; }

        public Nullable<int> SDT_PU_DAUHONG { get; set; }

        public Nullable<int> SDT_PU_ONLANH { get; set; }

        public Nullable<int> SDT_PU_DAUDAU { get; set; }

        public Nullable<int> SDT_PU_PHATBAN { get; set; }

        public Nullable<int> SDT_PU_TC_KHAC { get; set; }

        public Nullable<int> SDT_PU_TAI_BIEN_NANG { get; set; }

        public string GHI_CHU { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }

        public Nullable<decimal> COSO_ID { get; set; }

        public string TEN_CO_SO { get; set; }
    }
}
