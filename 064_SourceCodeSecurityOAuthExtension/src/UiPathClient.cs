/*
 * Gets an access token by posting the resource's token values as a login body to its token
 * endpoint, then reading the result field of the reply. The same parsing also handles replies that
 * the host obtains itself. No expiry is read from the reply; each token is stamped with the
 * current UTC time and a fixed lifetime.
 */
using System;
using SourceCode.Security.OAuth.Extensions.Models;
using SourceCode.Security.OAuth.Extensions.Services;

namespace SourceCode.Security.OAuth.Extensions
{
    public class UiPathClient
    {
        /// <summary>
        /// 3600 seconds, so a token expires one hour after its TokenUpdatedUtc.
        /// </summary>
        private const int TokenLifetimeSeconds = 3600;

        private readonly IWebClient _webClient;
        private readonly IJsonSerializer _jsonSerializer;

        public UiPathClient(IWebClient webClient, IJsonSerializer jsonSerializer)
        {
            if (webClient == null)
            {
                throw new ArgumentNullException(nameof(webClient));
            }

            if (jsonSerializer == null)
            {
                throw new ArgumentNullException(nameof(jsonSerializer));
            }

            _webClient = webClient;
            _jsonSerializer = jsonSerializer;
        }

        public OAuthToken IssueUserToken(OAuthResource oAuthResource)
        {
            var authRequest = AuthRequest.Create(oAuthResource.TokenValues);
            var uri = new Uri(oAuthResource.TokenEndpoint);

            // Disposing the response after parsing releases it; the returned token keeps no
            // reference to the response.
            using (var response = _webClient.Post(uri, authRequest))
            {
                return DeserializeTokenResponse(response);
            }
        }

        public OAuthToken DeserializeTokenResponse(IWebResponse response)
        {
            var authResponse = response.ReadResult<AuthResponse>();

            return new OAuthToken
            {
                ExpiresIn = TokenLifetimeSeconds,
                TokenUpdatedUtc = DateTime.UtcNow,
                AccessToken = authResponse.Result
            };
        }
    }
}
