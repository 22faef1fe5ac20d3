/*
 * Turns an OWIN AuthenticationTicket into a signed JWT string for the issuer given to the
 * constructor. Protect reads the audience id and base64url secret from app settings on every call,
 * signs with an HMAC key built from the secret, and copies the identity's claims and the ticket's
 * issue and expiry times into the token. Unprotect throws NotSupportedException, so this format
 * only writes tokens.
 */
using System;
using System.Configuration;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.DataHandler.Encoder;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;
using Thinktecture.IdentityModel.Tokens;

namespace NiisApiGateway.Providers
{
    public class CustomJwtFormat : ISecureDataFormat<AuthenticationTicket>
    {
        private readonly string _issuer = string.Empty;

        public CustomJwtFormat(string issuer)
        {
            _issuer = issuer;
        }
        public string Protect(AuthenticationTicket data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            //get subscriberId and subscriberSecret from config
            string audienceId = ConfigurationManager.AppSettings["as:SubscriberId"];
            string symmetricKeyAsBase64 = ConfigurationManager.AppSettings["as:SubscriberSecret"];
            var keyByteArray = TextEncodings.Base64Url.Decode(symmetricKeyAsBase64);
            var signingKey = new Thinktecture.IdentityModel.Tokens.HmacSigningCredentials(keyByteArray);
            // IssuedUtc and ExpiresUtc are nullable; .Value below throws InvalidOperationException
            // if either is unset, so the ticket must carry both.
            var issued = data.Properties.IssuedUtc;
            var expires = data.Properties.ExpiresUtc;
            var token = new System.IdentityModel.Tokens.JwtSecurityToken(_issuer, audienceId, data.Identity.Claims, issued.Value.UtcDateTime, expires.Value.UtcDateTime, signingKey);
            var handler = new System.IdentityModel.Tokens.JwtSecurityTokenHandler();
            // WriteToken yields the compact header.payload.signature form.
            var jwt = handler.WriteToken(token);
            return jwt;
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            throw new NotSupportedException();
        }
    }
}
