// Stand-in (see the project file): reads an OpenID Connect metadata document and its key set
// through the served package.
using System;
using System.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Modern = Microsoft.IdentityModel.Protocols.OpenIdConnect;

namespace Microsoft.IdentityModel.Protocols
{
    public static class OpenIdConnectConfigurationRetriever
    {
        public static async Task<OpenIdConnectConfiguration> GetAsync(string address, CancellationToken cancel)
        {
            var metadata = await Modern.OpenIdConnectConfigurationRetriever.GetAsync(address, cancel);
            // Only the issuer and the x5c certificates' keys are kept. The library's retriever
            // keeps the whole metadata document, endpoints included.
            var configuration = new OpenIdConnectConfiguration { Issuer = metadata.Issuer };
            foreach (var key in metadata.JsonWebKeySet?.Keys ?? new Microsoft.IdentityModel.Tokens.JsonWebKey[0])
            {
                foreach (string certificate in key.X5c)
                {
                    var token = new X509SecurityToken(new X509Certificate2(Convert.FromBase64String(certificate)));
                    configuration.SigningTokens.Add(token);
                    configuration.SigningKeys.Add(new X509AsymmetricSecurityKey(token.Certificate));
                }
            }
            return configuration;
        }
    }
}
