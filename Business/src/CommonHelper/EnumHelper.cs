namespace Business.CommonHelper
{
    /// <summary>
    /// Codes of the facility lookups (COSOTIEMCHUNG.HINH_THUC).
    /// </summary>
    public static class EnumHelper
    {
        public enum LOAI_HINH_COSOTIEMCHUNG
        {
            /// <summary>Commune health station, the facility of a registered commune.</summary>
            YTTN = 4
        }
    }
}
