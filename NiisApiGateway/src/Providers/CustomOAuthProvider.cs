/*
 * Issues OWIN OAuth tokens in two steps: ValidateClientAuthentication accepts a client only when
 * its secret matches the configured subscriber secret, then GrantResourceOwnerCredentials builds a
 * claims identity from the request's user name and client id and validates a ticket carrying it.
 */
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Claims;
using System.Threading.Tasks;



namespace NiisApiGateway.Providers
{
    public class CustomOAuthProvider : OAuthAuthorizationServerProvider
    {
        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            string clientId = string.Empty;
            string clientSecret = string.Empty;
            //get subscriberId and subscriberSecret under an Basic Authentication Header
            if (!context.TryGetBasicCredentials(out clientId, out clientSecret))
            {
                context.TryGetFormCredentials(out clientId, out clientSecret);
            }

            // Only a caller that holds the subscriber secret (this service's own Authenticate, after
            // it has checked the login) gets a token.
            if (clientId == null || clientSecret != ConfigurationManager.AppSettings["as:SubscriberSecret"])
            {
                // Setting an error leaves the client unvalidated, so this request gets no token.
                context.SetError("invalid", "Invalid data");
                return Task.FromResult<object>(null);
            }
            // The validated id becomes context.ClientId in the grant step, where it fills the
            // userId claim and the subscriber property.
            context.Validated(clientId);//subscriberId        
            return Task.FromResult<object>(null);
        }
        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            // Any origin may read the token response.
            var allowedOrigin = "*";
            context.OwinContext.Response.Headers.Add("Access-Control-Allow-Origin", new[] { allowedOrigin });

            var identity = new ClaimsIdentity("JWT");
            identity.AddClaim(new Claim(ClaimTypes.Name, context.UserName));
            identity.AddClaim(new Claim("sub", context.UserName));
            identity.AddClaim(new Claim("userId", context.ClientId));
            var props = new AuthenticationProperties(new Dictionary<string, string>
            {
                {
                    "subscriber",context.ClientId == null ? string.Empty : context.ClientId
                }
            });
            var ticket = new AuthenticationTicket(identity, props);
            context.Validated(ticket);
        }
    }
}
