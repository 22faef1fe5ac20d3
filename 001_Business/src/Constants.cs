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
    }
}
