/*
 * Per-locality count row for the under-one report: a child count, summary counts and one int per
 * dose column. Every count is a non-nullable int, so an unset column reads 0.
 */
namespace Business.CommonBusiness
{
    public class TCTEDuoi1Tuoi
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_TRE_DUOI_1_TUOI { get; set; }
        public int SO_TCDD { get; set; }
        public int SO_TIEM_DU_8MUI { get; set; }
        public int SO_TRE_DUOC_BAO_VE_UVSS { get; set; }
        /// <summary>
        /// VGBSS is split into two counts around the 24-hour mark.
        /// </summary>
        public int VGBSS_TRUOC_24 { get; set; }
        public int VGBSS_SAU_24 { get; set; }
        public int VGB1 { get; set; }
        public int VGB2 { get; set; }
        public int VGB3 { get; set; }
        public int BCG { get; set; }
        public int BH1 { get; set; }
        public int BH2 { get; set; }
        public int BH3 { get; set; }
        public int HG1 { get; set; }
        public int HG2 { get; set; }
        public int HG3 { get; set; }
        public int UV1 { get; set; }
        public int UV2 { get; set; }
        public int UV3 { get; set; }
        public int Hib1 { get; set; }
        public int Hib2 { get; set; }
        public int Hib3 { get; set; }
        public int OPV1 { get; set; }
        public int OPV2 { get; set; }
        public int OPV3 { get; set; }
        /// <summary>
        /// OPV runs to four columns while the other multi-dose series here stop at three.
        /// </summary>
        public int OPV4 { get; set; }        
        public int SOI1 { get; set; }
        public int PU_NHE { get; set; }
        public int PU_NANG { get; set; }
    }
}
