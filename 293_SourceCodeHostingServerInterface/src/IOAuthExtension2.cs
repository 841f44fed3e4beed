/*
 * Declares OAuth extension hooks that adjust endpoint URLs and the token web request before it is
 * sent.
 */
using SourceCode.Security.OAuth;
using System.Net;

namespace SourceCode.Hosting.Server.Interfaces
{
    public interface IOAuthExtension2 : IOAuthExtension
    {
        /// <summary>
        /// Turns the raw token endpoint response into a token, given the current OAuth state.
        /// </summary>
        OAuthToken DeserializeTokenResponse(WebResponse response, OAuthState oAuthState);
        WebRequest CustomizeTokenWebRequest(WebRequest tokenRequest, OAuthResource oAuthResource, OAuthState state);
        string CustomizeAuthorizationEndpoint(string authEndpoint, OAuthResource oAuthResource);
        string CustomizeTokenEndpoint(string tokenEndpoint, OAuthResource oAuthResource);
    }
}
