/*
 * Holds one flat row per DOI_TUONG_ID. It combines the child's identity, the mother's contact
 * details, area names and three date-and-lot pairs.
 */
using System;

namespace Business.CommonBusiness
{
    public class BV_TreTiemVGBSS
    {
        public Nullable<decimal> DOI_TUONG_ID { get; set; }
        public string HO_VA_TEN_TRE { get; set; }
        public Nullable<short> GIOI_TINH { get; set; }
        /// <summary>
        /// NGAY_SINH is a non-nullable DateTime, so an unset value reads DateTime.MinValue.
        /// </summary>
        public DateTime NGAY_SINH { get; set; }
        /// <summary>
        /// CAN_NANG has no fixed unit. Read it together with DON_VI_CAN_NANG.
        /// </summary>
        public Nullable<double> CAN_NANG { get; set; }
        public Nullable<int> DON_VI_CAN_NANG { get; set; }
        public string TEN_ME { get; set; }
        public string DIEN_THOAI_ME { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public string DIA_CHI_DANG_KY { get; set; }
        public Nullable<int> VGBSS_24H { get; set; }
        /// <summary>
        /// All the NGAY_TIEM fields are strings, not dates. They keep whatever format the producer
        /// chose and must be parsed before any date comparison.
        /// </summary>
        public string NGAY_TIEM_BCG { get; set; }
        public string SO_LO_VAC_XIN_BCG { get; set; }
        public string NGAY_TIEM { get; set; }
        public string SO_LO_VAC_XIN { get; set; }
        public string NGAY_TIEM_VGBSS { get; set; }
        public string SO_LO_VAC_XIN_VGBSS { get; set; }
        public Nullable<decimal> VACXIN_ID { get; set; }
    }
}
