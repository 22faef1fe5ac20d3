// Stand-in for Microsoft.Owin.Security.OAuth's token endpoint, written from the project's
// callers: POST TokenEndpointPath with grant_type=password (RFC 6749 section 4.3), the client
// and the grant checked by the provider, the ticket written by AccessTokenFormat.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json.Linq;

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerMiddleware : OwinMiddleware
    {
        private readonly OAuthAuthorizationServerOptions _options;

        public OAuthAuthorizationServerMiddleware(OwinMiddleware next, OAuthAuthorizationServerOptions options) : base(next)
        {
            _options = options;
        }

        public override async Task Invoke(OwinContext context)
        {
            var request = context.Request;
            if (request.Method != "POST" || !string.Equals(request.Path.Value, _options.TokenEndpointPath.Value, StringComparison.OrdinalIgnoreCase)
                || (!_options.AllowInsecureHttp && request.Uri.Scheme != Uri.UriSchemeHttps))
            {
                await Next.Invoke(context);
                return;
            }

            var form = HttpUtility.ParseQueryString(new StreamReader(request.Body).ReadToEnd());
            var client = new OAuthValidateClientAuthenticationContext(context, form);
            await _options.Provider.ValidateClientAuthentication(client);
            if (!client.IsValidated)
            {
                Write(context, 400, Error(client.Error ?? "invalid_client", client.ErrorDescription));
                return;
            }
            // Only the password grant is served. The real server also handles authorization_code,
            // refresh_token, client_credentials and custom grants, which here all get
            // unsupported_grant_type.
            if (form["grant_type"] != "password")
            {
                Write(context, 400, Error("unsupported_grant_type", null));
                return;
            }
            if (string.IsNullOrEmpty(form["username"]))
            {
                Write(context, 400, Error("invalid_request", "username is missing"));
                return;
            }

            var grant = new OAuthGrantResourceOwnerCredentialsContext(context, client.ClientId, form["username"], form["password"]);
            await _options.Provider.GrantResourceOwnerCredentials(grant);
            if (!grant.IsValidated)
            {
                Write(context, 400, Error(grant.Error ?? "invalid_grant", grant.ErrorDescription));
                return;
            }

            // The real server then runs the provider's TokenEndpoint step and can add a refresh
            // token through RefreshTokenProvider; this stub has neither.
            var now = DateTimeOffset.UtcNow;
            grant.Ticket.Properties.IssuedUtc = now;
            grant.Ticket.Properties.ExpiresUtc = now.Add(_options.AccessTokenExpireTimeSpan);
            Write(context, 200, new JObject
            {
                ["access_token"] = _options.AccessTokenFormat.Protect(grant.Ticket),
                ["token_type"] = "bearer",
                ["expires_in"] = (long)_options.AccessTokenExpireTimeSpan.TotalSeconds
            });
        }

        private static JObject Error(string error, string description)
        {
            var json = new JObject { ["error"] = error };
            if (description != null)
                json["error_description"] = description;
            return json;
        }

        private static void Write(OwinContext context, int status, JObject json)
        {
            context.Response.StatusCode = status;
            context.Response.Headers["Content-Type"] = new[] { "application/json;charset=UTF-8" };
            context.Response.Headers["Cache-Control"] = new[] { "no-cache" };
            var bytes = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.Body.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace Owin
{
    public static class OAuthAuthorizationServerExtensions
    {
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            return app.Use(typeof(OAuthAuthorizationServerMiddleware), options);
        }
    }
}
