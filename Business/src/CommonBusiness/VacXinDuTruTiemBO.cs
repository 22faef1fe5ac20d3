/*
 * One row per vaccine id, with its name and a TONG_SO_DU_KIEN total.
 */
namespace Business.CommonBusiness
{
    public class VacXinDuTruTiemBO
    {
        public int VAC_XIN_ID { get; set; }
        public string TEN_VAC_XIN { get; set; }
        public int TONG_SO_DU_KIEN { get; set; }
    }
}
