/*
 * Small projection of two name strings and a nullable integer status, with no logic.
 */
namespace Business.CommonBusiness
{
    public class LichSuTiem2_TenvacxinBO
    {
        public string TEN_VACXIN { get; set; }
        public string LO_VACXIN { get; set; }
        public int? TRANG_THAI_MUI_TIEM { get; set; }
    }
}
