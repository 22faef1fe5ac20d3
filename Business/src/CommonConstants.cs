namespace Business
{
    /// <summary>
    /// Values the business classes and controllers compare ids and flags with. Levels follow the
    /// scale of Business.CommonHelper.Constant: 0 central, 1 region, 2 province, 3 district,
    /// 4 commune.
    /// </summary>
    public class CommonConstants
    {
        /// <summary>
        /// IS_ACTIVE of a live (not deleted) row.
        /// </summary>
        public const short ACTIVE = 0;
        public const short TON_TAI = 0;

        /// <summary>
        /// Report level (CapId).
        /// </summary>
        public enum CapSistem
        {
            TuyenTW = 0,
            Tuyenkhuvuc = 1,
            Tuyentinh = 2,
            Tuyenhuyen = 3
        }

        /// <summary>
        /// Level of an administrative area.
        /// </summary>
        public enum DiaDiemHanhChinh
        {
            Tinh = 2,
            Huyen = 3,
            Xa = 4
        }

        /// <summary>
        /// COSOTIEMCHUNG.HINHTHUC: the level a facility works at.
        /// </summary>
        public enum CoSoTiemHinhThuc : short
        {
            Tinh = 2,
            Huyen = 3,
            Xa = 4
        }

        /// <summary>
        /// COSOTIEMCHUNG.PHANLOAI: 0 is a fixed public facility.
        /// </summary>
        public enum CoSoTiemPhanLoai : short
        {
            FIX = 0
        }

        /// <summary>
        /// Level (CAP_ID) of an agent search.
        /// </summary>
        public enum CAP_DON_VI
        {
            TINH = 2,
            HUYEN = 3,
            CO_SO = 4
        }

        /// <summary>
        /// -1 means no filter on the facility type.
        /// </summary>
        public enum PHAN_LOAI_CO_SO
        {
            TAT_CA = -1
        }

        /// <summary>
        /// -1 means no filter on the agent state.
        /// </summary>
        public enum TRANG_THAI_DAI_LY
        {
            TAT_CA = -1
        }
    }
}
