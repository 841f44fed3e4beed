// Stand-in for the token handler of the JSON Web Token library (not served): it validates through
// System.IdentityModel.Tokens.Jwt and keeps the claim types as the token names them.
using System;
using System.Security.Claims;
using Jwt = System.IdentityModel.Tokens.Jwt;
using Modern = Microsoft.IdentityModel.Tokens;

namespace Microsoft.IdentityModel.Tokens.JWT
{
    public class JWTSecurityTokenHandler
    {
        /// <summary>
        /// The principal of a token whose signature, lifetime, issuer and audience pass; throws
        /// otherwise.
        /// </summary>
        public ClaimsPrincipal ValidateToken(string jwtEncodedString, System.IdentityModel.Tokens.TokenValidationParameters validationParameters)
        {
            var signingToken = validationParameters.SigningToken as System.IdentityModel.Tokens.X509SecurityToken;
            if (signingToken == null)
                throw new ArgumentException("The signing token must be an X509SecurityToken.", "validationParameters");

            var parameters = new Modern.TokenValidationParameters
            {
                ValidateLifetime = validationParameters.ValidateExpiration || validationParameters.ValidateNotBefore,
                ValidateIssuer = validationParameters.ValidateIssuer,
                ValidIssuer = validationParameters.ValidIssuer,
                ValidateAudience = validationParameters.AllowedAudience != null,
                ValidAudience = validationParameters.AllowedAudience,
                IssuerSigningKey = new Modern.X509SecurityKey(signingToken.Certificate),
                RequireSignedTokens = true
            };
            Modern.SecurityToken validated;
            return new Jwt.JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(jwtEncodedString, parameters, out validated);
        }
    }
}
