/*
 * Pairs an int DIA_PHUONG_ID with an int SO_LUONG count.
 */
namespace Business.CommonBusiness.BaoCao
{
    public class TCTESoLuongTheoDiaPhuong
    {
        public int DIA_PHUONG_ID { get; set; }
        public int SO_LUONG { get; set; }
    }
}
