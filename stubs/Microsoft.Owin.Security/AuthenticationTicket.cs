// Stand-in for Microsoft.Owin.Security's ticket types, written from the project's callers: the
// OAuth provider builds a ticket and CustomJwtFormat turns it into a token.
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties(null);
        }

        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; private set; }
    }

    public class AuthenticationProperties
    {
        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Dictionary { get; private set; }
        public DateTimeOffset? IssuedUtc { get; set; }
        public DateTimeOffset? ExpiresUtc { get; set; }
    }

    public interface ISecureDataFormat<TData>
    {
        string Protect(TData data);
        TData Unprotect(string protectedText);
    }

    /// <summary>Active: the middleware sets the request's user on every request.</summary>
    public enum AuthenticationMode
    {
        Active
    }
}
