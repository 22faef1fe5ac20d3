namespace Business.CommonBusiness
{
    /// <summary>
    /// Levels of the CAP_ID scale, as switch labels of the report queries.
    /// </summary>
    public static class CapDonVi
    {
        public const int Quoc_Gia = 0;
        public const int KhuVuc = 1;
        public const int Tinh = 2;
        public const int Huyen = 3;
        public const int Xa = 4;
    }
}
