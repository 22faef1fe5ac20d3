/*
 * Holds two balances as int, so each is capped at 2,147,483,647, next to the ids and text fields
 * of one record.
 */
namespace Business.CommonBusiness.QuanTri
{
    public class ChuyenTienNoiBoBO
    {
        public int SO_DU_TAI_KHOAN { get; set; }

        public int SO_DU_TAI_KHOAN_VTPAY { get; set; }

        public string MA_CO_SO { get; set; }

        public int CO_SO_ID  { get; set; }

        public int DAI_LY_ID  { get; set; }

        public string TEN_CO_SO { get; set; }
    }
}
