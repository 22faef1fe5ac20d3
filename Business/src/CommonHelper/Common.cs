namespace Business.CommonBusiness
{
    public static class Common
    {
        /// <summary>
        /// Kind of goods on a stock transaction line (LOAI_HANG_HOA_ID); vaccines are kind 1, as
        /// LOAI_VAT_TU_ID 1 is.
        /// </summary>
        public enum LoaiHangHoaAfter
        {
            VACXIN = 1
        }
    }
}
