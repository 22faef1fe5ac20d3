/*
 * Extends the core CommonConvert with stateless static helpers: accent stripping, a random
 * alphanumeric salt, whitespace collapsing, escaping search text for Oracle LIKE or equality
 * matches, and numbered Dapper bind-variable lists. The search helpers pass their escaped text on
 * to the inherited ConvertToUnSign.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dapper;

namespace Business.CommonHelper
{
    public class CommonConvert : NiisCore.Common.CommonConvert
    {
        public static decimal GetTimestampSecond()
        {
             // Milliseconds since the Unix epoch, with both ends taken as local time.
             return (decimal)(DateTime.Now.ToLocalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime()).TotalMilliseconds;
        }

        public static string ConvertVN(string chucodau)
        {
            // đ and Đ have no Unicode decomposition, so normalization alone would leave them
            // unchanged.
            chucodau = chucodau.Replace("đ", "d");
            chucodau = chucodau.Replace("Đ", "D");

            // FormD splits letters from their combining marks; dropping NonSpacingMark characters
            // and recomposing with FormC turns "Hà Nội" into "Ha Noi".
            string FormD = chucodau.Normalize(NormalizationForm.FormD);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < FormD.Length; i++)
            {
                char ch = FormD[i];
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    sb.Append(ch);
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string GeneratorSalt(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var data = new byte[1];
            using (var rng = new RNGCryptoServiceProvider())
            {
                return new string(Enumerable.Repeat(chars, length)
                  .Select(s =>
                  {
                      // Avoids modulo bias: 62 characters give limit 256 - 256 % 62 = 248, so
                      // bytes 248-255 are redrawn and each character is equally likely.
                      var limit = 256 - 256 % s.Length;
                      do
                      {
                          rng.GetBytes(data);
                      } while (data[0] >= limit);
                      return s[data[0] % s.Length];
                  }).ToArray());
            }
        }

        //trim multi space to single space
        public static string RemoveSpaceBetweenWords(string str)
        {
            // A null separator splits on any whitespace, so tabs and newlines collapse too: "a   b
            // " becomes "a b".
            var strList = new System.Collections.Generic.List<string>(str.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            return string.Join(" ", strList.Select(x => x.Trim()));
        }

        public static string ToOracleSearchLikeNameText(string searchText)
        {
            if (searchText == null) return "%";
            // Backslash goes first so the escapes added for % and _ are not doubled again; 50%_a
            // becomes 50\%\_a before accent removal and %...% wrapping.
            searchText = searchText.Replace("\\", "\\\\");
            searchText = searchText.Replace("%", "\\%");
            searchText = searchText.Replace("_", "\\_");

            //Loại bỏ dấu khi tìm kiếm
            searchText = ConvertToUnSign(searchText);
            searchText = "%" + searchText + "%";
            return searchText;
        }

        public static string ToOracleSearchEqualNameText(string searchText)
        {
            if (searchText == null) return "";
            searchText = searchText.Replace("\\", "\\\\");
            searchText = searchText.Replace("%", "\\%");
            searchText = searchText.Replace("_", "\\_");
            //Loại bỏ dấu khi tìm kiếm
            searchText = ConvertToUnSign(searchText);
            return searchText;
        }

        public static string InsertDapperParameters<K>(ref DynamicParameters orlParameters, K[] lsIds, string uniqueParName)
        {
            string stringResultId = string.Empty;
            for (int i = 0; i <= lsIds.Length - 1; i++)
            {
                // Ids {5, 7} with "id" give ":id0, :id1" and parameters id0=5, id1=7; an empty
                // array returns "". Lists sharing one DynamicParameters need distinct
                // uniqueParName values or the names repeat.
                stringResultId += (i == 0) ? ":" + uniqueParName + i : ", :" + uniqueParName + i;
                orlParameters.Add(uniqueParName + i, lsIds[i]);
            }
            return stringResultId;
        }

        public static string InsertDapperParameters<K>(ref DynamicParameters orlParameters, System.Collections.Generic.List<K> lsIds, string uniqueParName)
        {
            string stringResultId = string.Empty;
            for (int i = 0; i <= lsIds.Count - 1; i++)
            {
                stringResultId += (i == 0) ? ":" + uniqueParName + i : ", :" + uniqueParName + i;
                orlParameters.Add(uniqueParName + i, lsIds[i]);
            }
            return stringResultId;
        }
    }
}
