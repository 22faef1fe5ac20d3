/*
 * VacxinKhangNguyenBO is one row linking a vaccine id to one KHANG_NGUYEN_ID.
 * VacxinAndListKhangNguyen keeps all of a vaccine's ids in a single string whose format this class
 * does not parse.
 */
namespace Business.CommonBusiness
{
    public class VacxinKhangNguyenBO
    {
        public int VACXIN_ID { get; set; }

        public string TEN_MUI_TIEM { get; set; }

        public int KHANG_NGUYEN_ID { get; set; }
    }
    public class VacxinAndListKhangNguyen
    {
        public int VACXIN_ID { get; set; }
        public string LIST_KHANG_NGUYEN_ID { get; set; }

    }
}
