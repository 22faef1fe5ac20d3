/*
 * Per-locality count rows: a single IPV total, and IPV and OPV counts split by dose.
 */
namespace Business.CommonBusiness
{
    public class TCTEIPV
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_IPV { get; set; }
    }
    public class TCTE_LOAI_IPV
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int DIA_PHUONG_ID{ get; set; }
        public int IPV1 { get; set; }
        public int IPV2 { get; set; }
        /// <summary>
        /// Third and later doses share one column.
        /// </summary>
        public int IPV3_PLUS { get; set; }
    }
    public class TCTE_LOAI_OPV
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int DIA_PHUONG_ID { get; set; }
        public int OPV1 { get; set; }
        public int OPV2 { get; set; }
        public int OPV3_PLUS { get; set; }
    }
}
