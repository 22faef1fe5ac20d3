/*
 * Holds two strings and six int counters, N1 to N6, which default to zero; the class itself gives
 * the counters no meaning.
 */
namespace Business.CommonBusiness
{
    public class ChonMonVaoDiaDiemThiBo
    {
        public string MA_DIADIEMTHI { set; get; }
        public string TEN_DIADIEMTHI { set; get; }
        public int N1 { set; get; }
        public int N2 { set; get; }
        public int N3 { set; get; }
        public int N4 { set; get; }
        public int N5 { set; get; }
        public int N6 { set; get; }
    }
}
