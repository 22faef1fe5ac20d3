/*
 * Keyed detail row for one disease, tied to a header by a required BAO_CAO_ID and identified by
 * BENH_TRUYEN_NHIEM_ID, TEN_BENH and ICD10, followed by a fixed grid of nullable int counts. The
 * grid is five prefixes (DUOI_1T, TU_1T_4T, TU_5T_9T, TU_10T_14T, TU_15T) times four groups (TCDD,
 * KO_TCDD, KO_TC, KO_RO) times MAC and CHET, so 5 times 4 times 2 gives 40 properties. No row or
 * column totals are stored, so any sum is left to callers.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BC_TCMR05_BTN_CHI_TIET
    {
        [Key]
        public decimal BAO_CAO_CHI_TIET_ID { get; set; }

        public decimal BAO_CAO_ID { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        /// <summary>
        /// BENH_TRUYEN_NHIEM_ID is a required int here but a nullable int on BC_TCMR07_VU_DICH, so
        /// values copied from that header need a null check.
        /// </summary>
        public int BENH_TRUYEN_NHIEM_ID { get; set; }

        public string TEN_BENH { get; set; }

        public string ICD10 { get; set; }

        /// <summary>
        /// Each prefix block repeats the same eight properties in the same order, group by group
        /// with MAC before CHET, so the TU_15T block at the end mirrors this DUOI_1T block.
        /// </summary>
        public Nullable<int> DUOI_1T_TCDD_MAC { get; set; }

        public Nullable<int> DUOI_1T_TCDD_CHET { get; set; }

        public Nullable<int> DUOI_1T_KO_TCDD_MAC { get; set; }

        public Nullable<int> DUOI_1T_KO_TCDD_CHET { get; set; }

        public Nullable<int> DUOI_1T_KO_TC_MAC { get; set; }

        public Nullable<int> DUOI_1T_KO_TC_CHET { get; set; }

        public Nullable<int> DUOI_1T_KO_RO_MAC { get; set; }

        public Nullable<int> DUOI_1T_KO_RO_CHET { get; set; }

        public Nullable<int> TU_1T_4T_TCDD_MAC { get; set; }

        public Nullable<int> TU_1T_4T_TCDD_CHET { get; set; }

        public Nullable<int> TU_1T_4T_KO_TCDD_MAC { get; set; }

        public Nullable<int> TU_1T_4T_KO_TCDD_CHET { get; set; }

        public Nullable<int> TU_1T_4T_KO_TC_MAC { get; set; }

        public Nullable<int> TU_1T_4T_KO_TC_CHET { get; set; }

        public Nullable<int> TU_1T_4T_KO_RO_MAC { get; set; }

        public Nullable<int> TU_1T_4T_KO_RO_CHET { get; set; }

        public Nullable<int> TU_5T_9T_TCDD_MAC { get; set; }

        public Nullable<int> TU_5T_9T_TCDD_CHET { get; set; }

        public Nullable<int> TU_5T_9T_KO_TCDD_MAC { get; set; }

        public Nullable<int> TU_5T_9T_KO_TCDD_CHET { get; set; }

        public Nullable<int> TU_5T_9T_KO_TC_MAC { get; set; }

        public Nullable<int> TU_5T_9T_KO_TC_CHET { get; set; }

        public Nullable<int> TU_5T_9T_KO_RO_MAC { get; set; }

        public Nullable<int> TU_5T_9T_KO_RO_CHET { get; set; }

        public Nullable<int> TU_10T_14T_TCDD_MAC { get; set; }

        public Nullable<int> TU_10T_14T_TCDD_CHET { get; set; }

        public Nullable<int> TU_10T_14T_KO_TCDD_MAC { get; set; }

        public Nullable<int> TU_10T_14T_KO_TCDD_CHET { get; set; }

        public Nullable<int> TU_10T_14T_KO_TC_MAC { get; set; }

        public Nullable<int> TU_10T_14T_KO_TC_CHET { get; set; }

        public Nullable<int> TU_10T_14T_KO_RO_MAC { get; set; }

        public Nullable<int> TU_10T_14T_KO_RO_CHET { get; set; }

        /// <summary>
        /// Nullable addition yields null when any operand is null: adding TU_15T_TCDD_MAC of 2 to a
        /// null TU_15T_KO_TCDD_MAC gives null, not 2, unless callers apply GetValueOrDefault or ??
        /// 0.
        /// </summary>
        public Nullable<int> TU_15T_TCDD_MAC { get; set; }

        public Nullable<int> TU_15T_TCDD_CHET { get; set; }

        public Nullable<int> TU_15T_KO_TCDD_MAC { get; set; }

        public Nullable<int> TU_15T_KO_TCDD_CHET { get; set; }

        public Nullable<int> TU_15T_KO_TC_MAC { get; set; }

        public Nullable<int> TU_15T_KO_TC_CHET { get; set; }

        public Nullable<int> TU_15T_KO_RO_MAC { get; set; }

        public Nullable<int> TU_15T_KO_RO_CHET { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
