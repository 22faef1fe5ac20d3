/*
 * Twelve int properties, THANG_1 to THANG_12, each defaulting to 0; the class holds no total and
 * does not accumulate values itself.
 */
namespace Business.CommonBusiness
{
    public class DanhSachTreLuyKeTCDDDuoi1TuoiTheoThang
    {
        public int THANG_1 { get; set; }
        public int THANG_2 { get; set; }
        public int THANG_3 { get; set; }
        public int THANG_4 { get; set; }
        public int THANG_5 { get; set; }
        public int THANG_6 { get; set; }
        public int THANG_7 { get; set; }
        public int THANG_8 { get; set; }
        public int THANG_9 { get; set; }
        public int THANG_10 { get; set; }
        public int THANG_11 { get; set; }
        public int THANG_12 { get; set; }
    }
}
