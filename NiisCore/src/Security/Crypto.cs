/*
 * Encrypts a string into Base64 AES ciphertext and decrypts ciphertext bytes back into a string.
 * Both use the public key and iv properties, which start at built-in defaults and can be
 * reassigned. Each call UTF-8 encodes them afresh, so a change takes effect on the next call.
 * Decryption needs the same key and iv that were used to encrypt, and it takes raw bytes, so
 * output from EncryptAES256 must be Base64-decoded before it is passed to DescryptAES256.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NiisCore.Security
{
    public class Crypto
    {
        private const string DEFAULT_KEY = "PLACEHOLDER_KEY_PLACEHOLDER_KEY_";
        private const string DEFAULT_IV = "PLACEHOLDER_IV__";

        public string key { get; set; }

        public string iv { get; set; }

        public Crypto()
        {
            key = DEFAULT_KEY;
            iv = DEFAULT_IV;
        }
        public string EncryptAES256(string plainText)
        {
            // AES accepts only 16, 24 or 32 byte keys and a 16 byte IV, so the UTF-8 lengths of
            // key and iv must match these or the Key/IV assignment throws.
            byte[] first = Encoding.UTF8.GetBytes(key);
            byte[] second = Encoding.UTF8.GetBytes(iv);
            byte[] src;

            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = first;
                aesAlg.IV = second;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }

                        // The array is read only after the StreamWriter is disposed. That disposal
                        // flushes the CryptoStream and writes the final padded block, which would
                        // otherwise be missing.
                        src = msEncrypt.ToArray();
                    }
                }
            }

            // With the default PKCS7 padding, "abc" encrypts to one 16 byte block, which is 24
            // Base64 characters. A 16 byte input gains a whole extra block, giving 32 bytes and 44
            // characters.
            return Convert.ToBase64String(src);
        }

        public string DescryptAES256(byte[] cipherText)
        {
            byte[] first = Encoding.UTF8.GetBytes(key);
            byte[] second = Encoding.UTF8.GetBytes(iv);

            string plaintext = null;

            // Empty ciphertext, key or IV is rejected before AES is set up.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (first == null || first.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (second == null || second.Length == 0)
            {
                throw new ArgumentNullException("IV");
            }

            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = first;
                aesAlg.IV = second;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // A wrong key or iv, or corrupted input, usually makes the final
                            // padding check throw a CryptographicException here.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }
    }
}
