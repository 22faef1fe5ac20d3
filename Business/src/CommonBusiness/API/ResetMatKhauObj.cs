/*
 * Carries only a TEN_DANG_NHAP string and a MAT_KHAU_MOI string, and neither is checked here.
 */
namespace Business.CommonBusiness.API
{
    public class ResetMatKhauObj
    {
        public string TEN_DANG_NHAP { get; set; }
        public string MAT_KHAU_MOI { get; set; }
    }
}
