namespace Business.CommonBusiness
{
    /// <summary>
    /// Search values of the immunisation report forms, as the report requests send them.
    /// </summary>
    public class MyConstants
    {
        public const int CONST_ACTIVE = 0;

        /// <summary>
        /// Facility kind: public (PHANLOAI 0), private (PHANLOAI 1), private clinic ward (PHANLOAI 2).
        /// </summary>
        public enum LOAI_CO_SO_TIEM_CHUNG
        {
            TAT_CA = 0,
            CONG_LAP = 1,
            TU_NHAN = 2,
            KHOA_TIEM_TU_NHAN = 3
        }

        /// <summary>
        /// Doses given at the subject's own facility, or given to subjects of another facility.
        /// </summary>
        public enum LOAI_TY_LE
        {
            CO_SO = 1,
            BI_TIEM_GIUM = 2
        }

        /// <summary>
        /// Report kind of form TCTE M02, one per HINH_THUC_TIEM_CHUNG value (1, 2, 3).
        /// </summary>
        public enum LOAI_BAO_CAO_TCT_EM_M02
        {
            MAT_THAT_LUNG = 1,
            LANH_THO_1_TUOI = 2,
            SQ_RP = 3
        }
    }
}
