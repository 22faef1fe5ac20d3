/*
 * Title-cases each word under the current culture, for example "abc def" becomes "Abc Def"; null
 * or empty input returns null.
 */
using System.Globalization;

namespace NiisApiGateway.Common
{
    public static class Ultilities
    {
        public static string FirstLetterToUpper(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str);
            }

            return null;
        }
    }
}
