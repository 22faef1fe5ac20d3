/*
 * Pairs one TEN_VAT_TU with one SO_LO as two plain strings.
 */
namespace Business.CommonBusiness.NghiepVuKho.TruyVanVacXin
{
    public class VacxinTheoLoBO
    {
        public string TEN_VAT_TU { get; set; }
        public string SO_LO { get; set; }
    }
}
