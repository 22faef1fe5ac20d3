namespace Business
{
    /// <summary>
    /// Flags and codes the business classes compare rows with.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// IS_ACTIVE of a live (not deleted) row.
        /// </summary>
        public const int IS_ACTIVE = 0;
        public const short ACTIVE = 0;

        /// <summary>
        /// COSOTIEMCHUNG.PHANLOAI: 0 a commune health station, 1 a preventive-health centre,
        /// 2 a hospital.
        /// </summary>
        public static class PHAN_LOAI_COSO
        {
            public const short KetHopTYT = 0;
            public const short YTeDuPhong = 1;
            public const short BenhVien = 2;
        }

        /// <summary>
        /// COSOTIEMCHUNG.HINHTHUC: the level of the area a facility covers.
        /// </summary>
        public static class PHAM_VI_DOI_TUONG
        {
            public const short VungMien = 1;
            public const short Tinh = 2;
            public const short Huyen = 3;
            public const short Xa = 4;
        }

        /// <summary>
        /// LICH_SU_TIEM_2.LOAI_CO_SO_TIEM: 3 (KHAC) is a dose given outside any facility, whose
        /// place is the free text DIA_DIEM_TIEM_KHAC.
        /// </summary>
        public enum LOAI_COSO_TIEM
        {
            COSO_CU_TRU = 3
        }

        /// <summary>
        /// Kind of reaction after a dose, as UIConstant.PHAN_UNG_SAU_TIEM numbers it.
        /// </summary>
        public enum LOAI_PHAN_UNG_ID
        {
            KO_CO_PHAN_UNG = 1,
            PHAN_UNG_KHONG_NGHIEM_TRONG_TAI_TRAM = 2,
            PHAN_UNG_KHONG_NGHIEM_TRONG_TAI_BENH_VIEN = 3,
            PHAN_UNG_KHAC = 4
        }

        /// <summary>
        /// XU_TRI_SAU_TIEM.TINH_TRANG: 3 death (NGAY_TU_VONG set), 4 the state described in
        /// MO_TA_TINH_TRANG.
        /// </summary>
        public enum TINH_TRANG_SK
        {
            TU_VONG = 3,
            THEO_DOI = 4
        }
    }
}
