/*
 * Pair of strings, TEN_VAC_XIN and TEN_KHANG_NGUYEN, with no logic.
 */
namespace Business.CommonBusiness
{
    public class ValidateKhamSangLocBO
    {
        public string TEN_VAC_XIN { get; set; }
        public string TEN_KHANG_NGUYEN { get; set; }
    }
}
