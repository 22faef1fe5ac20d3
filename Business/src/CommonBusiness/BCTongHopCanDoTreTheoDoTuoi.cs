/*
 * Two plain property classes with no behaviour: a row shape with a NHOM_TUOI label and counters,
 * and a search object that selects such rows. Every numeric field in the row is a non-nullable
 * decimal, so any value a producer never sets reads 0, not null.
 */
namespace Business.CommonBusiness
{
    public class BCTongHopCanDoTreTheoDoTuoi
    {
        public int STT { get; set; }
        public string NHOM_TUOI { get; set; }
        public decimal TS_TRE_QUAN_LY { get; set; }
        public decimal TS_TRE_DUOC_CAN { get; set; }
        /// <summary>
        /// After STT and NHOM_TUOI, most fields pair up by suffix. Each _TS field has a _TL twin
        /// with the same prefix, and TL_CAN and TL_DO follow TS_TRE_DUOC_CAN and TS_TRE_DUOC_DO in
        /// the same way.
        /// </summary>
        public decimal TL_CAN { get; set; }
        public decimal TS_TRE_DUOC_DO { get; set; }
        public decimal TL_DO { get; set; }
        public decimal THUA_CAN_TS { get; set; }
        public decimal THUA_CAN_TL { get; set; }
        public decimal SDD_CHIEUCAO_TUOI_TS { get; set; }
        public decimal SDD_CHIEUCAO_TUOI_TL { get; set; }
        public decimal SDD_CANNANG_TUOI_TS { get; set; }
        public decimal SDD_CANNANG_TUOI_TL { get; set; }
        public decimal SDD_CANNANG_TUOI_DO_1_TS { get; set; }
        public decimal SDD_CANNANG_TUOI_DO_1_TL { get; set; }
        public decimal SDD_CANNANG_TUOI_DO_2_TS { get; set; }
        public decimal SDD_CANNANG_TUOI_DO_2_TL { get; set; }
        public decimal SDD_CANNANG_TUOI_DO_3_TS { get; set; }
        public decimal SDD_CANNANG_TUOI_DO_3_TL { get; set; }
    }

    /// <summary>
    /// The five area ids are nullable, so an unset level reads null. Thang and Nam are plain ints,
    /// and a caller that omits them sends 0.
    /// </summary>
    public class SearchParamBCTongHopCanDoTreTheoDoTuoi
    {
        public int? CapId { get; set; }
        public int? VungMienId { get; set; }
        public int? TinhId { get; set; }
        public int? HuyenId { get; set; }
        public int? XaId { get; set; }
        public int Thang { get; set; }
        public int Nam { get; set; }
    }
}
