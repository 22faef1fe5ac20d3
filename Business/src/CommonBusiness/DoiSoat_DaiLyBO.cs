/*
 * Two shapes of the same nine columns. DoiSoat_DaiLy keeps every value as a string, while
 * DoiSoat_DaiLy_View types the last four as decimal, so moving from the first to the second
 * requires parsing those four strings.
 */
namespace Business.CommonBusiness
{
    public class DoiSoat_DaiLy
    {
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_CO_SO_TIEM_CHUNG { get; set; }
        public string MA_DAI_LY { get; set; }
        public string TEN_DICH_VU { get; set; }
        /// <summary>
        /// SO_LUONG through LOI_NHUAN are strings here, so the class enforces no numeric format or
        /// range on them.
        /// </summary>
        public string SO_LUONG { get; set; }
        public string DOANH_THU { get; set; }
        public string CHIA_SE { get; set; }
        public string LOI_NHUAN { get; set; }
    }

    public class DoiSoat_DaiLy_View
    {
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_CO_SO_TIEM_CHUNG { get; set; }
        public string MA_DAI_LY { get; set; }
        public string TEN_DICH_VU { get; set; }
        /// <summary>
        /// These four are non-nullable decimals, so a missing value reads 0 and cannot be told
        /// apart from a real zero.
        /// </summary>
        public decimal SO_LUONG { get; set; }
        public decimal DOANH_THU { get; set; }
        public decimal CHIA_SE { get; set; }
        public decimal LOI_NHUAN { get; set; }
    }
}
