/*
 * Holds one flat row of numeric counts, their TY_LE_ companions, and four levels of location ids
 * and names, with no validation or behavior of its own. Unlike its sibling classes in this
 * namespace, it has no Key attribute and does not import DataAnnotations, so the ID property is
 * just a plain decimal here.
 */
using System;

namespace Model.TCMR
{
    public class BC_02_01
    {
        public decimal ID { get; set; }

        public Nullable<decimal> SO_DOI_TUONG { get; set; }

        public Nullable<decimal> BCG { get; set; }

        /// <summary>
        /// Each TY_LE_ value is an independent auto-property that nothing in this class derives
        /// from the neighboring counts, so changing BCG leaves TY_LE_BCG untouched.
        /// </summary>
        public Nullable<decimal> TY_LE_BCG { get; set; }

        public Nullable<decimal> VGBSS_TRUOC_24 { get; set; }

        public Nullable<decimal> TY_LE_TRUOC_24 { get; set; }

        public Nullable<decimal> VGBSS_SAU_24 { get; set; }

        public Nullable<decimal> VGB1 { get; set; }

        public Nullable<decimal> VGB2 { get; set; }

        public Nullable<decimal> VGB3 { get; set; }

        public Nullable<decimal> TY_LE_VGB3 { get; set; }

        public Nullable<decimal> VGB4_PLUS { get; set; }

        public Nullable<decimal> DPT1 { get; set; }

        public Nullable<decimal> DPT2 { get; set; }

        public Nullable<decimal> DPT3 { get; set; }

        public Nullable<decimal> TY_LE_DPT3 { get; set; }

        public Nullable<decimal> HIB1 { get; set; }

        public Nullable<decimal> HIB2 { get; set; }

        public Nullable<decimal> HIB3 { get; set; }

        public Nullable<decimal> TY_LE_HIB3 { get; set; }

        public Nullable<decimal> OPV1 { get; set; }

        public Nullable<decimal> OPV2 { get; set; }

        public Nullable<decimal> OPV3_PLUS { get; set; }

        public Nullable<decimal> IPV1 { get; set; }

        public Nullable<decimal> IPV2 { get; set; }

        public Nullable<decimal> IPV3_PLUS { get; set; }

        public Nullable<decimal> DU_MUI_BL { get; set; }

        public Nullable<decimal> TY_LE_DU_MUI_BL { get; set; }

        public Nullable<decimal> SOI1 { get; set; }

        public Nullable<decimal> TY_LE_SOI1 { get; set; }

        public Nullable<decimal> TCDD { get; set; }

        public Nullable<decimal> TY_LE_TCDD { get; set; }

        public Nullable<decimal> BVUVSS { get; set; }

        public Nullable<decimal> TY_LE_BVUVSS { get; set; }

        /// <summary>
        /// The four location ids are non-nullable decimals, so an unset level reads as 0 rather
        /// than null, while the matching TEN_ strings stay null.
        /// </summary>
        public decimal VUNG_MIEN_ID { get; set; }

        public decimal TINH_ID { get; set; }

        public decimal HUYEN_ID { get; set; }

        public decimal XA_ID { get; set; }

        public string TEN_VUNG_MIEN { get; set; }

        public string TEN_TINH { get; set; }

        public string TEN_HUYEN { get; set; }

        public string TEN_XA { get; set; }

        /// <summary>
        /// NGAY_TIEM is a non-nullable DateTime and reads as DateTime.MinValue when not assigned,
        /// unlike the nullable NGAY_TAO and NGAY_SUA below.
        /// </summary>
        public DateTime NGAY_TIEM { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }
    }
}
