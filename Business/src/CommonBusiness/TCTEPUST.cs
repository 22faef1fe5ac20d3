/*
 * Per-locality counts split into PU_NHE and PU_NANG.
 */
namespace Business.CommonBusiness
{
    public class TCTEPUST
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int PU_NHE{ get; set; }
        public int PU_NANG { get; set; }
    }
}
