/*
 * One rate row for a place: a decimal TY_LE_TIEM beside SO_DA_TIEM and TONG_DOI_TUONG, with
 * nullable KHANG_NGUYEN_ID, VACXIN_ID and THU_TU_MUI_TIEM. Nothing here computes the rate.
 */
namespace Business.CommonBusiness
{
    public class TyLeTiemChung
    {
        public int? DIA_PHUONG_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public decimal TY_LE_TIEM { get; set; }
        public int SO_DA_TIEM { get; set; }
        public int TONG_DOI_TUONG { get; set; }
        public int? KHANG_NGUYEN_ID { get; set; }
        public int? VACXIN_ID { get; set; }
        public int? THU_TU_MUI_TIEM { get; set; }
    }
}
