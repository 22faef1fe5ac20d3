// Stand-in for Microsoft.Owin.Security.OAuth's server options, provider and contexts, written
// from the project's callers (Startup and CustomOAuthProvider).
using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerOptions
    {
        public PathString TokenEndpointPath { get; set; }
        /// <summary>
        /// Left unset, this is zero, so a token expires as it is issued; the real options default
        /// to twenty minutes.
        /// </summary>
        public TimeSpan AccessTokenExpireTimeSpan { get; set; }
        public bool AllowInsecureHttp { get; set; }
        public OAuthAuthorizationServerProvider Provider { get; set; }
        /// <summary>
        /// Left unset, this stays null; the real middleware fills in a data-protection ticket
        /// format.
        /// </summary>
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }
    }

    /// <summary>Validates nothing by itself: a request passes only what an override validates.</summary>
    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            return Task.FromResult<object>(null);
        }
    }

    public abstract class BaseValidatingContext
    {
        protected BaseValidatingContext(OwinContext context)
        {
            OwinContext = context;
        }

        public OwinContext OwinContext { get; private set; }
        public bool IsValidated { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public void SetError(string error, string errorDescription)
        {
            Error = error;
            ErrorDescription = errorDescription;
            IsValidated = false;
        }

        protected void Validated()
        {
            IsValidated = true;
        }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
        private readonly NameValueCollection _form;

        public OAuthValidateClientAuthenticationContext(OwinContext context, NameValueCollection form) : base(context)
        {
            _form = form;
        }

        public string ClientId { get; private set; }

        /// <summary>Reads "Authorization: Basic base64(client_id:client_secret)".</summary>
        public bool TryGetBasicCredentials(out string clientId, out string clientSecret)
        {
            clientId = clientSecret = null;
            var header = OwinContext.Request.GetHeader("Authorization");
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            // A header that is not valid Base64 throws here; the real method catches that and
            // returns false.
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            var colon = pair.IndexOf(':');
            if (colon < 0)
                return false;
            clientId = Uri.UnescapeDataString(pair.Substring(0, colon));
            clientSecret = Uri.UnescapeDataString(pair.Substring(colon + 1));
            return true;
        }

        /// <summary>Reads client_id and client_secret from the form body.</summary>
        public bool TryGetFormCredentials(out string clientId, out string clientSecret)
        {
            clientId = _form["client_id"];
            clientSecret = _form["client_secret"];
            return clientId != null;
        }

        public void Validated(string clientId)
        {
            ClientId = clientId;
            Validated();
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(OwinContext context, string clientId, string userName, string password) : base(context)
        {
            ClientId = clientId;
            UserName = userName;
            Password = password;
        }

        public string ClientId { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public AuthenticationTicket Ticket { get; private set; }

        public void Validated(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            Validated();
        }
    }
}
