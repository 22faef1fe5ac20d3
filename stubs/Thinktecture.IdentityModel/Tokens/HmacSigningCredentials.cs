// Stand-in for Thinktecture.IdentityModel.Tokens.HmacSigningCredentials, written from the
// project's callers (CustomJwtFormat): HMAC-SHA256 (JWT "HS256") with the given key.
using Microsoft.IdentityModel.Tokens;

namespace Thinktecture.IdentityModel.Tokens
{
    public class HmacSigningCredentials : SigningCredentials
    {
        public HmacSigningCredentials(byte[] key)
            : base(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256)
        {
        }
    }
}
