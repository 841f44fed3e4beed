/*
 * Builds JWT TokenValidationParameters from OpenID Connect discovery metadata, either for one
 * metadata endpoint or for a list of OAuth resources. Each overload downloads the configuration,
 * copies its issuer, signing keys and signing tokens, and turns on issuer and lifetime checks.
 * Only the resource overload also checks the audience.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Protocols;
using SourceCode.Security.OAuth;

namespace SourceCode.IdentityModel.Tokens
{
    public static class JwtTokenValidation
    {
        /// <summary>
        /// Key into each resource's TokenValues that holds the audience that resource expects.
        /// </summary>
        private const string AudienceParameterName = "audience";

        /// <summary>
        /// Audience checking is off here because the endpoint alone gives no audience; the token's
        /// issuer must equal the single issuer named in the metadata.
        /// </summary>
        public static async Task<TokenValidationParameters> GetTokenValidationParametersAsync(String metadataEndpoint, CancellationToken cancel, Boolean saveSignInToken = true)
        {
            var config = await OpenIdConnectConfigurationRetriever.GetAsync(metadataEndpoint, cancel);

            return new TokenValidationParameters
            {
                IssuerSigningKeys = config.SigningKeys,
                IssuerSigningTokens = config.SigningTokens,
                SaveSigninToken = saveSignInToken,
                ValidateAudience = false,
                ValidateIssuer = true,
                ValidateLifetime = true,
                ValidIssuer = config.Issuer
            };
        }

        public static async Task<TokenValidationParameters> GetTokenValidationParametersAsync(List<OAuthResource> resources, CancellationToken cancel = default(CancellationToken), Boolean saveSignInToken = true)
        {
            if (resources == null)
                throw new ArgumentNullException("resources");

            var signingKeys = new List<SecurityKey>();
            var signingTokens = new List<SecurityToken>();
            var validIssuers = new List<String>();
            var validAudiences = new List<String>();

            // Resources are fetched one after another. A blank endpoint throws before any later
            // resource is read, and an empty list yields parameters with empty issuer, audience
            // and key lists.
            foreach (var resource in resources)
            {
                if (String.IsNullOrWhiteSpace(resource.MetadataEndpoint))
                    throw new ArgumentNullException("MetadataEndpoint");

                var config = await OpenIdConnectConfigurationRetriever.GetAsync(resource.MetadataEndpoint, cancel);
                // For example, two resources give two audiences and two issuers, and a token
                // passes the audience and issuer checks when each matches any entry.
                validAudiences.Add(resource.TokenValues[AudienceParameterName].Value);
                validIssuers.Add(config.Issuer);
                signingKeys.AddRange(config.SigningKeys);
                signingTokens.AddRange(config.SigningTokens);
            }

            return new TokenValidationParameters
            {
                IssuerSigningKeys = signingKeys,
                IssuerSigningTokens = signingTokens,
                SaveSigninToken = saveSignInToken,
                ValidateAudience = true,
                ValidateIssuer = true,
                ValidateLifetime = true,
                ValidAudiences = validAudiences,
                ValidIssuers = validIssuers
            };
        }
    }
}
