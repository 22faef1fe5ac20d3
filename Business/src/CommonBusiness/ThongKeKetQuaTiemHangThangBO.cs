/*
 * One row per vaccine; TONG_THUC_TIEM is stored, not summed from the two counts.
 */
namespace Business.CommonBusiness
{
    public class ThongKeKetQuaTiemHangThangBO
    {
        public  string TEN_VACXIN { get; set; }
        
        public  int SO_DU_KIEN { get; set; }

        public  int THUC_TIEM_QUAN_LY { get; set; }

        public  int THUC_TIEM_VANG_LAI { get; set; }

        public  int TONG_THUC_TIEM { get; set; }
    }   
}
