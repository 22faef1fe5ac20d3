/*
 * Provides an MD5 hex digest, plus a reversible encryption of a decimal value with Rijndael. The
 * two mark methods derive the same key and IV: they append a fixed suffix to the caller's key, run
 * PasswordDeriveBytes over the result, and use the ASCII digits of the combined key's length as
 * the salt. A value encrypted with one key can only be read back by DecryptMark with that same
 * key. DecryptMark expects exactly the Base64 text that EncryptMark produces.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Business.CommonHelper
{
    public class Encrypt
    {
        private const string TASK_PRE_KEY = "YOUR_MARK_KEY_SUFFIX";

        /// <summary>
        /// Hashes the bytes from Encoding.Default, so non-ASCII input depends on the system code
        /// page. The result is 32 lowercase hex characters with the dashes removed.
        /// </summary>
        public static string MD5(string s)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                var valueArray = System.Text.Encoding.Default.GetBytes(s);
                return BitConverter.ToString(md5.ComputeHash(valueArray)).ToLower().Replace("-", "");
            }
        }

        public static string EncryptMark(decimal input, string key)
        {
            // Both mark methods append the same suffix, which keeps their derived keys identical.
            key += TASK_PRE_KEY;
            using (RijndaelManaged AES = new RijndaelManaged())
            {
                // The plaintext is the UTF-16 form of the decimal's ToString output, which uses
                // the current culture's number format.
                byte[] Key = System.Text.Encoding.Unicode.GetBytes(input.ToString());
                // The salt is the length written as digits. A combined key of 25 characters, for
                // example, gives the two bytes for "2" and "5".
                byte[] IV = System.Text.Encoding.ASCII.GetBytes(key.Length.ToString());
                using (var pdb = new PasswordDeriveBytes(key, IV))
                {
                    // The first 32 derived bytes become the cipher key and the next 16 become the
                    // IV. DecryptMark must call GetBytes in the same order.
                    ICryptoTransform ENCRYPT = AES.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16));
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, ENCRYPT, CryptoStreamMode.Write))
                        {
                            cs.Write(Key, 0, Key.Length);
                            // FlushFinalBlock writes the padded last block, so the MemoryStream
                            // holds the full ciphertext before it is read.
                            cs.FlushFinalBlock();

                            var s = ms.ToArray();
                            ms.Close();
                            cs.Close();
                            return Convert.ToBase64String(s);
                        }
                    }
                }
            }
        }

        public static decimal DecryptMark(string input, string key)
        {
            key += TASK_PRE_KEY;
            using (RijndaelManaged AES = new RijndaelManaged())
            {
                byte[] Key = Convert.FromBase64String(input);
                byte[] IV = System.Text.Encoding.ASCII.GetBytes(key.Length.ToString());

                using (var pdb = new PasswordDeriveBytes(key, IV))
                {
                    ICryptoTransform DECRYPT = AES.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16));
                    using (var ms = new MemoryStream(Key))
                    {
                        using (var cs = new CryptoStream(ms, DECRYPT, CryptoStreamMode.Read))
                        {
                            // The ciphertext length is enough room, because the padded plaintext
                            // is never longer than it. The variable data holds the number of bytes
                            // actually decrypted.
                            var buffer = new byte[Key.Length];
                            var data = cs.Read(buffer, 0, buffer.Length);
                            ms.Close();
                            cs.Close();
                            // Parsing uses the current culture, so it reads back only what
                            // EncryptMark wrote under a compatible culture.
                            return Decimal.Parse(System.Text.Encoding.Unicode.GetString(buffer, 0, data));
                        }
                    }
                }
            }
        }
    }
}
