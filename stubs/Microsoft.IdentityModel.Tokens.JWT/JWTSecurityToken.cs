// Stand-in for the JWT token class that the OAuth service and its extensions read access tokens
// with (the library is not served): it parses the encoded token through
// System.IdentityModel.Tokens.Jwt, without validating it.
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace Microsoft.IdentityModel.Tokens.JWT
{
    public class JWTSecurityToken
    {
        private readonly JwtSecurityToken _token;

        /// <summary>
        /// Throws when the text is not an encoded JSON web token.
        /// </summary>
        public JWTSecurityToken(string jwtEncodedString)
        {
            _token = new JwtSecurityToken(jwtEncodedString);
        }

        public IEnumerable<Claim> Claims
        {
            get { return _token.Claims; }
        }

        /// <summary>
        /// The decoded header and payload as JSON, joined by a dot.
        /// </summary>
        public override string ToString()
        {
            return _token.ToString();
        }
    }
}
