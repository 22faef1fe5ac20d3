// Stand-in for Microsoft.Owin.Security.Jwt, written from the project's callers (Startup): a
// bearer token is checked for its issuer, audience, HMAC signature and lifetime by
// System.IdentityModel.Tokens.Jwt, and a valid one becomes the request's user.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin.Security.Jwt;

namespace Microsoft.Owin.Security.Jwt
{
    public class JwtBearerAuthenticationOptions
    {
        public AuthenticationMode AuthenticationMode { get; set; }
        public IEnumerable<string> AllowedAudiences { get; set; }
        public IEnumerable<IIssuerSecurityTokenProvider> IssuerSecurityTokenProviders { get; set; }
    }

    public interface IIssuerSecurityTokenProvider
    {
        string Issuer { get; }
        IEnumerable<SecurityKey> SecurityKeys { get; }
    }

    public class SymmetricKeyIssuerSecurityTokenProvider : IIssuerSecurityTokenProvider
    {
        public SymmetricKeyIssuerSecurityTokenProvider(string issuer, byte[] key)
        {
            Issuer = issuer;
            SecurityKeys = new[] { new SymmetricSecurityKey(key) };
        }

        public string Issuer { get; private set; }
        public IEnumerable<SecurityKey> SecurityKeys { get; private set; }
    }

    public class JwtBearerAuthenticationMiddleware : OwinMiddleware
    {
        private readonly JwtSecurityTokenHandler _handler = new JwtSecurityTokenHandler();
        private readonly TokenValidationParameters _parameters;

        /// <summary>
        /// AuthenticationMode is never read, so the user is set on every request. The real
        /// middleware does that only in Active mode; in Passive mode it authenticates only when
        /// asked.
        /// </summary>
        public JwtBearerAuthenticationMiddleware(OwinMiddleware next, JwtBearerAuthenticationOptions options) : base(next)
        {
            _parameters = new TokenValidationParameters
            {
                ValidAudiences = options.AllowedAudiences,
                ValidIssuers = options.IssuerSecurityTokenProviders.Select(p => p.Issuer).ToList(),
                IssuerSigningKeys = options.IssuerSecurityTokenProviders.SelectMany(p => p.SecurityKeys).ToList(),
                AuthenticationType = "JWT"
            };
        }

        public override Task Invoke(OwinContext context)
        {
            var header = context.Request.GetHeader("Authorization");
            if (header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    SecurityToken token;
                    context.Request.User = _handler.ValidateToken(header.Substring(7).Trim(), _parameters, out token);
                }
                catch (Exception ex) when (ex is SecurityTokenException || ex is ArgumentException)
                {
                    // An invalid or expired token leaves the request anonymous: [Authorize] answers 401.
                }
            }
            return Next.Invoke(context);
        }
    }
}

namespace Owin
{
    public static class JwtBearerAuthenticationExtensions
    {
        public static IAppBuilder UseJwtBearerAuthentication(this IAppBuilder app, JwtBearerAuthenticationOptions options)
        {
            return app.Use(typeof(JwtBearerAuthenticationMiddleware), options);
        }
    }
}
