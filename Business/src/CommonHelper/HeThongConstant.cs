namespace Business.CommonBusiness
{
    /// <summary>
    /// System-wide values: the live-row flag, the administrative levels on the CAP_ID scale, and
    /// the dose order of the JE (VNNB) antigen in LICH_SU_TIEM_KHANG_NGUYEN.STT.
    /// </summary>
    public class HeThongConstant
    {
        public const int DANG_SU_DUNG = 0;

        public enum IS_ACTIVE : short
        {
            ACTIVE = 0
        }

        public enum CAP_HANH_CHINH
        {
            QUOC_GIA = 0,
            BO_VUNG = 1,
            TINH = 2,
            XA = 4
        }

        public enum LICH_SU_TIEM_KHANG_NGUYEN_STT_NB
        {
            LAN1 = 1,
            LAN2 = 2,
            LAN3 = 3
        }
    }
}
