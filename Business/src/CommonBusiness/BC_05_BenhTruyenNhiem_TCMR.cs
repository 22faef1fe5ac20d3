/*
 * Holds one flat row of counters for each BENH_TRUYEN_NHIEM_ID. The 40 counters form a grid of
 * five name prefixes (DUOI_1T, TU_1T_4T, TU_5T_9T, TU_10T_14T, TU_15T). Each prefix takes the four
 * middle parts TCDD, KO_TCDD, KO_TC and KO_RO, and each of those has a MAC and a CHET field, so 5
 * × 4 × 2 = 40.
 */
using System;

namespace Business.CommonBusiness
{
    public class BC_05_BenhTruyenNhiem_TCMR
    {
        /// <summary>
        /// This id is the only nullable number in the class. The 40 counters below can never be
        /// null.
        /// </summary>
        public Decimal? BENH_TRUYEN_NHIEM_ID { get; set; }
        public String TEN_BENH { get; set; }
        /// <summary>
        /// HH has no counterpart in BenhTruyenNhiemSaveBO. The code field is named ICD10 here but
        /// ICD10_BENH there, so a copy by name leaves both of these unmatched.
        /// </summary>
        public String ICD10 { get; set; }
        public String HH { get; set; }
        /// <summary>
        /// The counter names match BenhTruyenNhiemSaveBO one for one, so a copy by property name
        /// transfers all 40. Because they are non-nullable, summing them across rows needs no null
        /// checks.
        /// </summary>
        public Decimal DUOI_1T_TCDD_MAC { get; set; }
        public Decimal DUOI_1T_TCDD_CHET { get; set; }
        public Decimal DUOI_1T_KO_TCDD_MAC { get; set; }
        public Decimal DUOI_1T_KO_TCDD_CHET { get; set; }
        public Decimal DUOI_1T_KO_TC_MAC { get; set; }
        public Decimal DUOI_1T_KO_TC_CHET { get; set; }
        public Decimal DUOI_1T_KO_RO_MAC { get; set; }
        public Decimal DUOI_1T_KO_RO_CHET { get; set; }

        public Decimal TU_1T_4T_TCDD_MAC { get; set; }
        public Decimal TU_1T_4T_TCDD_CHET { get; set; }
        public Decimal TU_1T_4T_KO_TCDD_MAC { get; set; }
        public Decimal TU_1T_4T_KO_TCDD_CHET { get; set; }
        public Decimal TU_1T_4T_KO_TC_MAC { get; set; }
        public Decimal TU_1T_4T_KO_TC_CHET { get; set; }
        public Decimal TU_1T_4T_KO_RO_MAC { get; set; }
        public Decimal TU_1T_4T_KO_RO_CHET { get; set; }

        public Decimal TU_5T_9T_TCDD_MAC { get; set; }
        public Decimal TU_5T_9T_TCDD_CHET { get; set; }
        public Decimal TU_5T_9T_KO_TCDD_MAC { get; set; }
        public Decimal TU_5T_9T_KO_TCDD_CHET { get; set; }
        public Decimal TU_5T_9T_KO_TC_MAC { get; set; }
        public Decimal TU_5T_9T_KO_TC_CHET { get; set; }
        public Decimal TU_5T_9T_KO_RO_MAC { get; set; }
        public Decimal TU_5T_9T_KO_RO_CHET { get; set; }


        public Decimal TU_10T_14T_TCDD_MAC { get; set; }
        public Decimal TU_10T_14T_TCDD_CHET { get; set; }
        public Decimal TU_10T_14T_KO_TCDD_MAC { get; set; }
        public Decimal TU_10T_14T_KO_TCDD_CHET { get; set; }
        public Decimal TU_10T_14T_KO_TC_MAC { get; set; }
        public Decimal TU_10T_14T_KO_TC_CHET { get; set; }
        public Decimal TU_10T_14T_KO_RO_MAC { get; set; }
        public Decimal TU_10T_14T_KO_RO_CHET { get; set; }

        /// <summary>
        /// Unlike the other four prefixes, this last block names only one bound. It still has the
        /// same eight fields.
        /// </summary>
        public Decimal TU_15T_TCDD_MAC { get; set; }
        public Decimal TU_15T_TCDD_CHET { get; set; }
        public Decimal TU_15T_KO_TCDD_MAC { get; set; }
        public Decimal TU_15T_KO_TCDD_CHET { get; set; }
        public Decimal TU_15T_KO_TC_MAC { get; set; }
        public Decimal TU_15T_KO_TC_CHET { get; set; }
        public Decimal TU_15T_KO_RO_MAC { get; set; }
        public Decimal TU_15T_KO_RO_CHET { get; set; }
        
    }
}
