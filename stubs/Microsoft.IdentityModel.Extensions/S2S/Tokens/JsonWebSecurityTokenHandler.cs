// Stand-in for SharePoint's server-to-server token library (not served): writes a JSON web token
// through System.IdentityModel.Tokens.Jwt, signed RS256 with the certificate of X509 signing
// credentials, or unsigned without credentials.
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;

namespace Microsoft.IdentityModel.S2S.Tokens
{
    public class JsonWebSecurityTokenHandler
    {
        public string WriteTokenAsString(JsonWebSecurityToken token)
        {
            Microsoft.IdentityModel.Tokens.SigningCredentials signingCredentials = null;
            if (token.SigningCredentials != null)
            {
                var certificate = ((System.IdentityModel.Tokens.X509SigningCredentials)token.SigningCredentials).Certificate;
                signingCredentials = new Microsoft.IdentityModel.Tokens.X509SigningCredentials(certificate, Microsoft.IdentityModel.Tokens.SecurityAlgorithms.RsaSha256);
            }
            var claims = token.Claims.Select(c => new Claim(c.ClaimType, c.Value));
            var jwt = new JwtSecurityToken(token.Issuer, token.Audience, claims, token.ValidFrom, token.ValidTo, signingCredentials);
            return new JwtSecurityTokenHandler().WriteToken(jwt);
        }
    }
}
