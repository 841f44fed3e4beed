// Stand-in for SharePoint's server-to-server token library (not served): a JSON web token to be
// written, signed with the credentials when they are given.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;

namespace Microsoft.IdentityModel.S2S.Tokens
{
    public class JsonWebSecurityToken
    {
        public JsonWebSecurityToken(string issuer, string audience, DateTime validFrom, DateTime validTo, IEnumerable<JsonWebTokenClaim> claims)
            : this(issuer, audience, validFrom, validTo, claims, null)
        {
        }

        public JsonWebSecurityToken(string issuer, string audience, DateTime validFrom, DateTime validTo, IEnumerable<JsonWebTokenClaim> claims, SigningCredentials signingCredentials)
        {
            Issuer = issuer;
            Audience = audience;
            ValidFrom = validFrom;
            ValidTo = validTo;
            Claims = new List<JsonWebTokenClaim>(claims);
            SigningCredentials = signingCredentials;
        }

        public string Issuer { get; private set; }

        public string Audience { get; private set; }

        public DateTime ValidFrom { get; private set; }

        public DateTime ValidTo { get; private set; }

        public IList<JsonWebTokenClaim> Claims { get; private set; }

        public SigningCredentials SigningCredentials { get; private set; }
    }
}
