// Stand-in (see the project file): the issuer of an OpenID Connect provider and the certificates
// it signs its tokens with.
using System.Collections.Generic;
using System.IdentityModel.Tokens;

namespace Microsoft.IdentityModel.Protocols
{
    public class OpenIdConnectConfiguration
    {
        public OpenIdConnectConfiguration()
        {
            SigningKeys = new List<SecurityKey>();
            SigningTokens = new List<SecurityToken>();
        }

        public string Issuer { get; set; }

        public ICollection<SecurityKey> SigningKeys { get; private set; }

        public ICollection<SecurityToken> SigningTokens { get; private set; }
    }
}
