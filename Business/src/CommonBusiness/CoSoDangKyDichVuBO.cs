/*
 * Plain mutable record of six string properties with no behaviour. Each one stays null until a
 * caller sets it, and nothing here checks the values.
 */
using Model.TCMR;

namespace Business.CommonBusiness
{
    public class CoSoDangKyDichVuBO
    {
        
        public string TEN_CO_SO { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
    }
}
