/*
 * Holds a report row and a request type. The row has nullable place ids, a name and many int
 * counters for two groups, numbered UV1 to UV5 with and without a _TN suffix. The request carries
 * a month, a year and a list of items to save.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class TiemVXUVvaTinhHinhBenhUVSSNew_BO
    {
        public decimal? XA_ID { get; set; }
        public decimal? HUYEN_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_PHU_NU_CO_THAI { get; set; }
        public int SO_PNCT_UV1 { get; set; }
        public int SO_PNCT_UV2 { get; set; }
        public int SO_PNCT_UV3 { get; set; }
        public int SO_PNCT_UV4 { get; set; }
        public int SO_PNCT_UV5 { get; set; }
        public int SO_PHU_NU_15_35 { get; set; }
        /// <summary>
        /// The unsuffixed PN1535 counters stop at UV3, while the _TN set runs to UV5. The last
        /// three _TN counters are declared after PU_NANG and PU_NHE.
        /// </summary>
        public int SO_PN1535_UV1 { get; set; }
        public int SO_PN1535_UV2 { get; set; }
        public int SO_PN1535_UV3 { get; set; }
        public int SO_PNCT_UV1_TN { get; set; }
        public int SO_PNCT_UV2_TN { get; set; }
        public int SO_PNCT_UV3_TN { get; set; }
        public int SO_PNCT_UV4_TN { get; set; }
        public int SO_PNCT_UV5_TN { get; set; }
        public int SO_PN1535_UV1_TN { get; set; }
        public int SO_PN1535_UV2_TN { get; set; }
        public int PU_NANG { get; set; }
        public int PU_NHE { get; set; }

        public int SO_PN1535_UV3_TN { get; set; }
        public int SO_PN1535_UV4_TN { get; set; }
        public int SO_PN1535_UV5_TN { get; set; }
    }

    public class TiemVXUVvaTinhHinhBenhUVSSRequest
    {
        /// <summary>
        /// THANG and NAM are plain ints with no range check here, and read as 0 when unset.
        /// </summary>
        public int THANG { get; set; }
        public int NAM { get; set; }
        /// <summary>
        /// Null until assigned, so code reading the request must check it before iterating.
        /// </summary>
        public List<BC_TCMR04_TIEM_UV_BO> LIST_UVSS_SAVE { get; set; }
    }
}
