/*
 * A per-area row of fifteen int counters: five vaccine groups, each with suffixes _1, _2 and _3.
 */
namespace Business.CommonBusiness
{
    public class ThongKeSoLieuTiemMoiBO
    {
        public string TEN_DIA_PHUONG { get; set; }
        /// <summary>
        /// Every counter is an int that starts at 0, so a row nobody filled looks the same as one
        /// with real zero counts.
        /// </summary>
        public int Quinvaxem_1 { get; set; }
        public int Quinvaxem_2 { get; set; }
        public int Quinvaxem_3 { get; set; }
        public int Combefive_1 { get; set; }
        public int Combefive_2 { get; set; }
        public int Combefive_3 { get; set; }
        public int DPT_VGB_HIB_1 { get; set; }
        public int DPT_VGB_HIB_2 { get; set; }
        public int DPT_VGB_HIB_3 { get; set; }
        public int TD_1 { get; set; }
        public int TD_2 { get; set; }
        public int TD_3 { get; set; }
        public int IPV_1 { get; set; }
        public int IPV_2 { get; set; }
        public int IPV_3 { get; set; }
    }
}
