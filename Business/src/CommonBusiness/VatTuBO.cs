/*
 * Pairs SoLo with an int VatTuID, unlike the decimal VatTuID in VacxinSoLoBO.
 */
namespace Business.CommonBusiness
{
    public class VatTuBO
    {
        public string SoLo { get; set; }
        public int VatTuID { get; set; }
    }
}
