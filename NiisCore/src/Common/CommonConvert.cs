/*
 * Removes diacritics: FormD splits each accented letter into base letter plus marks, and the loop
 * drops the non-spacing marks.
 */
using System.Globalization;
using System.Text;

namespace NiisCore.Common
{
    public class CommonConvert
    {
        public static string ConvertToUnSign(string s)
        {
            var temp = s.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (var t in temp)
            {
                var uc = CharUnicodeInfo.GetUnicodeCategory(t);
                if (uc != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(t);
                }
            }
            // Đ and đ have no decomposition, so they pass the loop unchanged; "Đường" arrives here
            // as "Đuong" and leaves as "Duong".
            sb = sb.Replace('Đ', 'D');
            sb = sb.Replace('đ', 'd');
            return (sb.ToString()).Normalize(NormalizationForm.FormD);
        }
    }
}
