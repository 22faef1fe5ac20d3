namespace Business.CommonHelper
{
    public static class StringExtension
    {
        /// <summary>
        /// The text without Vietnamese accents, as CommonConvert.ConvertToUnSign gives it.
        /// </summary>
        public static string ConvertToUnSign(this string s)
        {
            return CommonConvert.ConvertToUnSign(s);
        }
    }
}
