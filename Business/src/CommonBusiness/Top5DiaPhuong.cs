/*
 * One ranked row for a chart: a place, a double TY_LE_TIEM_KHANG_NGUYEN, the SO_DUOC_TIEM and
 * TONG_DOI_TUONG counts, and a THU_TU ordering value. Nothing here computes the rate from the
 * counts.
 */
namespace Business.CommonBusiness
{
    public class Top5DiaPhuong
    {
        public int? DIAPHUONG_ID { get; set; }
        public string TENDIAPHUONG { get; set; }
        public double TY_LE_TIEM_KHANG_NGUYEN { get; set; }
        public int SO_DUOC_TIEM { get; set; }
        public int TONG_DOI_TUONG { get; set; }
        public int KHANG_NGUYEN_ID { get; set; }
        public int THU_TU { get; set; }
    }
}
