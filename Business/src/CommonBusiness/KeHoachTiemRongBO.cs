/*
 * A nullable plan id, with NGAY_BAT_DAU as text and the names TENTINH, TENHUYEN, TENXA and TENCOSO
 * carried alongside it.
 */
namespace Business.CommonBusiness
{
    public class KeHoachTiemRongBO
    {
        public decimal? KE_HOACH_TIEM_ID { get; set; }
        public string NGAY_BAT_DAU { get; set; }
        public string TENTINH { get; set; }
        public string TENHUYEN { get; set; }
        public string TENXA { get; set; }
        public string TENCOSO { get; set; }
    }
}
