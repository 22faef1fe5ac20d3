/*
 * Carries one HUYEN_ID row. TINH_ID, IS_ACTIVE and THU_TU are nullable, so missing values stay
 * null instead of 0.
 */
namespace Business.CommonBusiness
{
    /// <summary>
    /// Thông tin quận huyện
    /// </summary>
    public class QuanHuyen2BO
    {
        public int HUYEN_ID { get; set; }
        public string TEN_HUYEN { get; set; }
        public int? TINH_ID { get; set; }
        public short? IS_ACTIVE { get; set; }
        public int? THU_TU { get; set; }
        public string MA_HUYEN { get; set; }
    }
}
