/*
 * Groups hashing and encryption helpers. It produces random strings from a cryptographic generator
 * and lowercase hex digests with MD5, SHA1 or SHA256. Encode_Data chooses among these hash
 * algorithms by name. MD5_Encode_MaDOiTuong and MD5_Decrypt form an inverse pair: both run
 * TripleDES in ECB mode with PKCS7 padding, keyed by the MD5 of the app setting "MD5_Decrypt".
 * Text encrypted under one value of that setting decrypts correctly only while the setting keeps
 * that value.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Configuration;

namespace Business.CommonHelper
{
    public class MaHoaMatKhau
    {
        /// <summary>
        /// Builds the string one character at a time. A character that is already present is
        /// discarded and i is stepped back, so each character appears at most once in the result.
        /// </summary>
        public static string GenerateRandomString(int length)
        {
            char[] charSet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
            string result = string.Empty;

            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    // NextRandom(random, 1, 62) returns an index from 1 to 61.
                    int charLocation = NextRandom(random, 1, charSet.Length);
                    if (!result.Contains(charSet.GetValue(charLocation).ToString()))
                        result += charSet.GetValue(charLocation);
                    else
                        i--;
                }
            }

            return result;
        }

        private static int NextRandom(RandomNumberGenerator random, int minValue, int maxValue)
        {
            byte[] bytes = new byte[4];
            random.GetBytes(bytes);
            uint value = BitConverter.ToUInt32(bytes, 0);
            // The modulo maps four random bytes into the range from minValue up to, but not
            // including, maxValue. For example, value 100 with min 1 and max 62 gives 1 + 100 % 61
            // = 40.
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

        /// <summary>
        /// MD5 Encode
        /// </summary>
        /// <param name="str_endcode">Password</param>
        /// <returns></returns>
        public static string MD5_Encode(string str_endcode)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(str_endcode));
                StringBuilder strBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    // The format "x2" writes each byte as two lowercase hex digits, so a 16-byte
                    // MD5 digest becomes 32 characters.
                    strBuilder.Append(data[i].ToString("x2"));
                }
                return strBuilder.ToString();
            }
        }

        public static string SHA1_Encode(string plainText)
        {
            var sha1 = SHA1.Create();

            // Convert the input string to a byte array and compute the hash. 
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            byte[] hash = sha1.ComputeHash(data);

            sha1.Dispose();

            return GetStringFromHash(hash);
        }

        public static string SHA256_Encode(string plainText)
        {
            var sha256 = SHA256.Create();

            // Convert the input string to a byte array and compute the hash. 
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            byte[] hash = sha256.ComputeHash(data);

            sha256.Dispose();

            return GetStringFromHash(hash);
        }

        /// <summary>
        /// Gives 40 characters for SHA1 and 64 for SHA256, because each byte becomes two lowercase
        /// hex digits.
        /// </summary>
        private static string GetStringFromHash(byte[] hash)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                result.Append(hash[i].ToString("x2"));
            }
            return result.ToString();
        }

        public static string MD5_Encode_MaDOiTuong(string str_endcode)
        {
            using (MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider())
            {
                using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
                {
                    // The key is the 16-byte MD5 of the setting, a key length that TripleDES
                    // accepts.
                    des.Key = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(WebConfigurationManager.AppSettings["MD5_Decrypt"]));

                    // The mode and padding must match MD5_Decrypt, or the round trip fails.
                    des.Mode = CipherMode.ECB;
                    des.Padding = PaddingMode.PKCS7;

                    using (ICryptoTransform desEncrypt = des.CreateEncryptor())
                    {
                        byte[] data = Encoding.UTF8.GetBytes(str_endcode);

                        byte[] results = desEncrypt.TransformFinalBlock(data, 0, data.Length);
                        return Convert.ToBase64String(results, 0, results.Length);
                    }
                }
            }
        }

        public static string MD5_Decrypt(string str_endcode)
        {
            using (MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider())
            {
                using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
                {
                    // This is the same key derivation as in MD5_Encode_MaDOiTuong, so the method
                    // reverses that method's Base64 output.
                    des.Key = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(WebConfigurationManager.AppSettings["MD5_Decrypt"]));

                    des.Mode = CipherMode.ECB;
                    des.Padding = PaddingMode.PKCS7;
                
                    using (ICryptoTransform desEncrypt = des.CreateDecryptor())
                    {
                        byte[] data = Convert.FromBase64String(str_endcode);

                        byte[] results = desEncrypt.TransformFinalBlock(data, 0, data.Length);
                        return Encoding.UTF8.GetString(results);
                    }
                }
            }
        }

        /// <summary>
        /// The name match ignores case through ToLower, and a null name throws. MD5_SHA1 hashes the
        /// 40-character SHA1 hex text again with MD5 and returns 32 characters. Any unrecognized
        /// name gets the same MD5_SHA1 result.
        /// </summary>
        public static string Encode_Data(string plainText, string ThuatToanMaHoa)
        {
            if (ThuatToanMaHoa.ToLower().Equals(Constant.THUAT_TOAN.MD5_SHA1.ToLower()))
            {
                return MD5_Encode(SHA1_Encode(plainText));
            }
            else if (ThuatToanMaHoa.ToLower().Equals(Constant.THUAT_TOAN.SHA256.ToLower()))
            {
                return SHA256_Encode(plainText);
            }
            else if (ThuatToanMaHoa.ToLower().Equals(Constant.THUAT_TOAN.SHA1.ToLower()))
            {
                return SHA1_Encode(plainText);
            }
            //default
            return MD5_Encode(SHA1_Encode(plainText));
        }
    }
}
