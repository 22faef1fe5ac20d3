/*
 * The save-side form of one BC_05_BenhTruyenNhiem_TCMR row. It has the same 40 counters, in the
 * same five prefixes, four middle parts and MAC/CHET pairs, with the same names. The disease code
 * is named ICD10_BENH here, and there is no HH field.
 */
namespace Business.CommonBusiness
{
    public class BenhTruyenNhiemSaveBO
    {
        /// <summary>
        /// The only nullable field. A row can be built without an id, while every counter always
        /// has a value.
        /// </summary>
        public decimal? BENH_TRUYEN_NHIEM_ID { get; set; }

        public string TEN_BENH { get; set; }
        public string ICD10_BENH { get; set; }
        /// <summary>
        /// A counter a caller leaves unset stays 0. A saved row then records 0 for that cell, not
        /// "no data".
        /// </summary>
        public decimal DUOI_1T_TCDD_MAC { get; set; }
        public decimal DUOI_1T_TCDD_CHET { get; set; }
        public decimal DUOI_1T_KO_TCDD_MAC { get; set; }
        public decimal DUOI_1T_KO_TCDD_CHET { get; set; }
        public decimal DUOI_1T_KO_TC_MAC { get; set; }
        public decimal DUOI_1T_KO_TC_CHET { get; set; }
        public decimal DUOI_1T_KO_RO_MAC { get; set; }
        public decimal DUOI_1T_KO_RO_CHET { get; set; }
        public decimal TU_1T_4T_TCDD_MAC { get; set; }
        public decimal TU_1T_4T_TCDD_CHET { get; set; }
        public decimal TU_1T_4T_KO_TCDD_MAC { get; set; }
        public decimal TU_1T_4T_KO_TCDD_CHET { get; set; }
        public decimal TU_1T_4T_KO_TC_MAC { get; set; }
        public decimal TU_1T_4T_KO_TC_CHET { get; set; }
        public decimal TU_1T_4T_KO_RO_MAC { get; set; }
        public decimal TU_1T_4T_KO_RO_CHET { get; set; }
        public decimal TU_5T_9T_TCDD_MAC { get; set; }
        public decimal TU_5T_9T_TCDD_CHET { get; set; }
        public decimal TU_5T_9T_KO_TCDD_MAC { get; set; }
        public decimal TU_5T_9T_KO_TCDD_CHET { get; set; }
        public decimal TU_5T_9T_KO_TC_MAC { get; set; }
        public decimal TU_5T_9T_KO_TC_CHET { get; set; }
        public decimal TU_5T_9T_KO_RO_MAC { get; set; }
        public decimal TU_5T_9T_KO_RO_CHET { get; set; }
        public decimal TU_10T_14T_TCDD_MAC { get; set; }
        public decimal TU_10T_14T_TCDD_CHET { get; set; }
        public decimal TU_10T_14T_KO_TCDD_MAC { get; set; }
        public decimal TU_10T_14T_KO_TCDD_CHET { get; set; }
        public decimal TU_10T_14T_KO_TC_MAC { get; set; }
        public decimal TU_10T_14T_KO_TC_CHET { get; set; }
        public decimal TU_10T_14T_KO_RO_MAC { get; set; }
        public decimal TU_10T_14T_KO_RO_CHET { get; set; }
        /// <summary>
        /// As in the read-side class, the TU_15T block names only one bound.
        /// </summary>
        public decimal TU_15T_TCDD_MAC { get; set; }
        public decimal TU_15T_TCDD_CHET { get; set; }
        public decimal TU_15T_KO_TCDD_MAC { get; set; }
        public decimal TU_15T_KO_TCDD_CHET { get; set; }
        public decimal TU_15T_KO_TC_MAC { get; set; }
        public decimal TU_15T_KO_TC_CHET { get; set; }
        public decimal TU_15T_KO_RO_MAC { get; set; }
        public decimal TU_15T_KO_RO_CHET { get; set; }
    }
}
