using System;

namespace Business.CommonBusiness
{
    public static class THOI_GIAN
    {
        /// <summary>
        /// The month of a date as the number yyyyMM (March 2024 is 202403), so months compare in
        /// time order, as the THANG_NAM field of the stock index holds them.
        /// </summary>
        public static long convertMONTH_YEAR(DateTime ngay)
        {
            return ngay.Year * 100L + ngay.Month;
        }
    }
}
