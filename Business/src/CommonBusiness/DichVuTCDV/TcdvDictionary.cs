namespace Business.CommonBusiness.DichVuTCDV
{
    public static class TcdvDictionary
    {
        /// <summary>
        /// DON_VI_THOI_GIAN_SU_DUNG of a software package: 1 days, 2 months, 3 years.
        /// </summary>
        public static class DON_VI_TINH_THOI_GIAN_SU_DUNG
        {
            public const int NGAY = 1;
            public const int THANG = 2;
            public const int NAM = 3;
        }
    }

    /// <summary>
    /// DICH_VU.LOAI_DICH_VU: 1 is a text-message package.
    /// </summary>
    public enum ENUM_LOAI_DICH_VU
    {
        TIN_NHAN = 1
    }

    /// <summary>
    /// A debt-paid revenue record sent to BCCS; the reply adds its description.
    /// </summary>
    public class RevenueInforDTOCongNo : RevenueInforDTO
    {
        public string description { get; set; }
    }
}
