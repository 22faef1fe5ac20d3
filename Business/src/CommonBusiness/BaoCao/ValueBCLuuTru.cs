/*
 * Same shape as BC_TIEM_CHUNG_LUU_TRU, but keyed by a TEN_DIA_PHUONG string instead.
 */
namespace Business.CommonBusiness.BaoCao
{
    public class ValueBCLuuTru
    {
        public string TEN_DIA_PHUONG { get; set; }
        public string MA_TIEU_CHI { get; set; }
        public string VALUE { get; set; }

    }
}
