/*
 * Links SoLo to the decimal ids VatTuID and VacXinID and to the text VacXinName.
 */
namespace Business.CommonBusiness
{
    public class VacxinSoLoBO
    {
        public string SoLo { get; set; }
        public decimal VatTuID { get; set; }
        public decimal VacXinID { get; set; }
        public string VacXinName { get; set; }
    }
}
