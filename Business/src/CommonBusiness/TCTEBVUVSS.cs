/*
 * One row: a locality name and its count of SO_TRE_DUOC_BAO_VE_UVSS.
 */
namespace Business.CommonBusiness
{
    public class TCTEBVUVSS
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_TRE_DUOC_BAO_VE_UVSS { get; set; }
    }
}
