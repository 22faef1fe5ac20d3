namespace Business.CommonBusiness
{
    public class EnumBusiness
    {
        /// <summary>
        /// Where a reaction after vaccination was treated (NOI_XU_TRI_ID).
        /// </summary>
        public enum NoiXuTri : short
        {
            TaiNha = 1,
            TramYTe = 2,
            BenhVienTuyenHuyen = 3,
            BenhVienTuyenTinhTrungUong = 4,
            YTeTuNhan = 5,
            Khac = 6
        }
    }
}
