// Stand-in for the validation settings of the JSON Web Token library (not served), in both forms
// its callers use: the first (AllowedAudience, SigningToken), read by JWTSecurityTokenHandler, and
// the later one (ValidAudiences, IssuerSigningTokens), read by JwtSecurityTokenHandler.
using System.Collections.Generic;

namespace System.IdentityModel.Tokens
{
    public class TokenValidationParameters
    {
        public bool ValidateExpiration { get; set; }

        public bool ValidateNotBefore { get; set; }

        public bool ValidateIssuer { get; set; }

        public string ValidIssuer { get; set; }

        /// <summary>
        /// The audience the token must name; null lets any audience through.
        /// </summary>
        public string AllowedAudience { get; set; }

        /// <summary>
        /// An X509SecurityToken whose certificate signed the token.
        /// </summary>
        public SecurityToken SigningToken { get; set; }

        public IEnumerable<string> ValidAudiences { get; set; }

        /// <summary>
        /// X509SecurityTokens whose certificates may have signed the token.
        /// </summary>
        public IEnumerable<SecurityToken> IssuerSigningTokens { get; set; }

        /// <summary>
        /// X509AsymmetricSecurityKeys whose certificates may have signed the token.
        /// </summary>
        public IEnumerable<SecurityKey> IssuerSigningKeys { get; set; }

        public IEnumerable<string> ValidIssuers { get; set; }

        public bool ValidateAudience { get; set; }

        public bool ValidateLifetime { get; set; }

        public bool SaveSigninToken { get; set; }
    }
}
