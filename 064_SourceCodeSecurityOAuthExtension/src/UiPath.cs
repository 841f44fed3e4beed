/*
 * Plugs a token issuer into the host. Init builds one serializer, a web client that uses it, and a
 * client object that all later calls share, so Init must run before any token method is called.
 * IssueUserToken passes only the resource to the client and ignores the credential, audience and
 * refresh token. Responses that the host supplies are wrapped and parsed the same way as replies
 * to the client's own POST.
 */
using System;
using System.Net;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.OAuth.Extensions.Services;

namespace SourceCode.Security.OAuth.Extensions
{
    public class UiPath : OAuthExtensionBase, IHostableType
    {
        public override bool IssuesUserToken
        {
            get { return true; }
        }

        private IJsonSerializer _jsonSerializer;
        private IWebClient _webClient;
        private UiPathClient _client;


        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _jsonSerializer = new JsonSerializer();
            _webClient = new Services.WebClient(_jsonSerializer);

            _client = new UiPathClient(_webClient, _jsonSerializer);
        }


        public override OAuthToken IssueUserToken(Guid primaryCredentialID, OAuthResource oAuthResource, string resourceAudience, string refreshToken)
        {
            return _client.IssueUserToken(oAuthResource);
        }

        public override string DecodeAccessToken(string accessToken)
        {
            return accessToken;
        }

        public override OAuthToken DeserializeTokenResponse(System.Net.WebResponse response, OAuthState oAuthState)
        {
            var httpWebResponse = (HttpWebResponse)response;
            var webResponse = new Services.WebResponse(httpWebResponse, _jsonSerializer);
            return _client.DeserializeTokenResponse(webResponse);
        }

        public override OAuthToken DeserializeTokenResponse(System.Net.WebResponse response)
        {
            // The client does not use the state, so null is passed.
            return DeserializeTokenResponse(response, null);
        }

        public void Unload() { }
    }
}
