// Stand-in for the 4.x System.IdentityModel.Tokens.JwtSecurityToken and JwtSecurityTokenHandler,
// written from the project's callers (CustomJwtFormat): the served 5.x types under their old names.
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;

namespace System.IdentityModel.Tokens
{
    public class JwtSecurityToken : Jwt.JwtSecurityToken
    {
        public JwtSecurityToken(string issuer, string audience, IEnumerable<Claim> claims, DateTime? notBefore, DateTime? expires, SigningCredentials signingCredentials)
            : base(issuer, audience, claims, notBefore, expires, signingCredentials)
        {
        }
    }

    public class JwtSecurityTokenHandler : Jwt.JwtSecurityTokenHandler
    {
    }
}
