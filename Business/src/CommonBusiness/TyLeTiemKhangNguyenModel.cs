/*
 * A row for a place with two nullable counts in lowercase names, tredatiem and sotre. No rate is
 * computed here.
 */
namespace Business.CommonBusiness
{
    public class TyLeTiemKhangNguyenModel
    {
        public int? DIAPHUONG_ID { get; set; }
        public string TENDIAPHUONG { get; set; }
        public int? tredatiem { get; set; }
        public int? sotre { get; set; }
    }
}
