/*
 * Produces values for HMAC request signing: an access key id string of length 20 from a shared
 * helper, a 32-byte secret from a cryptographic random generator encoded as Base64, and a Base64
 * HMAC-SHA256 of a UTF-8 message. SignContent decodes its key from Base64, so secrets from
 * GenerateSecretKey can be passed to it as they are.
 */
using System;
using System.Text;
using DAL.Repository;
using System.Data.SqlClient;
using System.Data;
using Model;
using Business.CommonHelper;
using Model.TCMR;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Cryptography;

namespace Business.Business.Security
{
    public class HMACAuthencationBusiness
    {

        public string GenerateAccessKeyId()
        {
            return CommonHelper.MaHoaMatKhau.GenerateRandomString(20);
        }

        public string GenerateSecretKey()
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                byte[] data = new byte[32]; // 256-bit key
                rng.GetBytes(data);
                // 32 bytes encode to a 44-character Base64 string.
                return Convert.ToBase64String(data);
            }
        }

        /// <summary>
        /// Ký dữ liệu
        /// </summary>
        /// <param name="message"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public string SignContent(string message, string secretKey)
        {
            // secretKey must be valid Base64, otherwise Convert.FromBase64String throws a
            // FormatException.
            byte[] keyBytes = Convert.FromBase64String(secretKey);
            byte[] messageBytes = Encoding.UTF8.GetBytes(message);

            using (var hmac = new HMACSHA256(keyBytes))
            {
                var hash = hmac.ComputeHash(messageBytes);
                // The 32-byte hash is returned as 44 Base64 characters. A verifier must hash the
                // same UTF-8 text with the same key to get an equal string.
                return Convert.ToBase64String(hash);
            }
        }
    }
}
