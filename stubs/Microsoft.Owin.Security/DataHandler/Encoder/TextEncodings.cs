// Stand-in for Microsoft.Owin.Security.DataHandler.Encoder.TextEncodings, written from the
// project's callers: the JWT key setting is Base64Url text (RFC 4648 section 5, no padding).
using System;

namespace Microsoft.Owin.Security.DataHandler.Encoder
{
    public static class TextEncodings
    {
        public static readonly Base64UrlTextEncoder Base64Url = new Base64UrlTextEncoder();
    }

    public class Base64UrlTextEncoder
    {
        public byte[] Decode(string text)
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }
}
