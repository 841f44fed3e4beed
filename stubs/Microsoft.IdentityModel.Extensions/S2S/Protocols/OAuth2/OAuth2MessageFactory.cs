// Stand-in for SharePoint's server-to-server token library (not served): builds OAuth2 requests.
namespace Microsoft.IdentityModel.S2S.Protocols.OAuth2
{
    public static class OAuth2MessageFactory
    {
        public static OAuth2AccessTokenRequest CreateAccessTokenRequestWithClientCredentials(string clientId, string clientSecret, string scope)
        {
            var request = new OAuth2AccessTokenRequest();
            request.Parameters["grant_type"] = "client_credentials";
            request.Parameters["client_id"] = clientId;
            request.Parameters["client_secret"] = clientSecret;
            request.Parameters["scope"] = scope;
            return request;
        }
    }
}
