// Stand-in for the token handler of the JSON Web Token library in its later form (namespace
// System.IdentityModel.Tokens; that version is not served): it reads and validates through
// System.IdentityModel.Tokens.Jwt, with the claim types mapped to the long claim URIs.
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Jwt = System.IdentityModel.Tokens.Jwt;
using Modern = Microsoft.IdentityModel.Tokens;

namespace System.IdentityModel.Tokens
{
    public class JwtSecurityTokenHandler
    {
        /// <summary>Whether the text is a JSON web token in compact form.</summary>
        public bool CanReadToken(string tokenString)
        {
            return new Jwt.JwtSecurityTokenHandler().CanReadToken(tokenString);
        }

        /// <summary>
        /// The token, undecoded claims and all; throws when the text is not a JSON web token.
        /// </summary>
        public SecurityToken ReadToken(string tokenString)
        {
            return new JwtSecurityToken(tokenString);
        }

        /// <summary>
        /// The principal of a token whose signature, lifetime, issuer and audience pass; throws
        /// otherwise. The signing keys are those of the signing tokens (certificates) and keys.
        /// </summary>
        public ClaimsPrincipal ValidateToken(string securityToken, TokenValidationParameters validationParameters, out SecurityToken validatedToken)
        {
            var keys = (validationParameters.IssuerSigningTokens ?? Enumerable.Empty<SecurityToken>())
                .OfType<X509SecurityToken>().Select(t => (Modern.SecurityKey)new Modern.X509SecurityKey(t.Certificate))
                .Concat((validationParameters.IssuerSigningKeys ?? Enumerable.Empty<SecurityKey>())
                    .OfType<AsymmetricSecurityKey>().Select(k => (Modern.SecurityKey)new Modern.RsaSecurityKey(
                        (System.Security.Cryptography.RSA)k.GetAsymmetricAlgorithm(SecurityAlgorithms.RsaSha256Signature, false))));
            var parameters = new Modern.TokenValidationParameters
            {
                ValidAudiences = validationParameters.ValidAudiences,
                ValidateAudience = validationParameters.ValidateAudience || validationParameters.ValidAudiences != null,
                ValidIssuer = validationParameters.ValidIssuer,
                ValidIssuers = validationParameters.ValidIssuers,
                ValidateIssuer = validationParameters.ValidIssuer != null || validationParameters.ValidIssuers != null,
                SaveSigninToken = validationParameters.SaveSigninToken,
                IssuerSigningKeys = keys.ToList()
            };
            Modern.SecurityToken token;
            ClaimsPrincipal principal = new Jwt.JwtSecurityTokenHandler().ValidateToken(securityToken, parameters, out token);
            validatedToken = new JwtSecurityToken(securityToken);
            return principal;
        }
    }
}
