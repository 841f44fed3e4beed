using System;
using SourceCode.Security.OAuth;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IOAuth interface.
    /// </summary>
    public interface IOAuthService
    {
        string GetTokenRequest(OAuthResource oAuthResource, string authorizationCode);
        /// <summary>
        /// The request body is sent as raw bytes to the endpoint given as a Uri.
        /// </summary>
        OAuthToken GetOAuthTokenFromWebRequest(Uri oAuthEndpoint, byte[] data, string resource, string accessToken);
        /// <summary>
        /// Resources can be looked up by name or by id. GetOAuthResourceID maps a name to its id.
        /// </summary>
        Guid GetOAuthResourceID(string resourceName);
        OAuthResource GetOAuthResource(string resourceName);
        OAuthResource GetOAuthResource(Guid resourceID);
        /// <summary>
        /// The next three overloads reach a user token by session cookie, by FQN or by primary
        /// credential id. forceRefreshToken is passed to each of them.
        /// </summary>
        OAuthToken GetOAuthTokenBySession(string sessionCookie, Guid resourceID, string resourceAudience, bool forceRefreshToken);
        OAuthToken GetOAuthTokenByFQN(string fqn, Guid resourceID, string resourceAudience, bool forceRefreshToken);  
        OAuthToken GetOAuthToken(Guid primaryCredentialID, Guid resourceID, string resourceAudience, bool forceRefreshToken);
        /// <summary>
        /// The app-only token takes a force flag. The DB variant below takes none and only reads
        /// what is stored.
        /// </summary>
        OAuthToken GetOAuthAppOnlyToken(Guid resourceId, string resourceAudience, bool forceTokenRefresh);
        OAuthToken GetOAuthAppOnlyTokenFromDB(Guid resourceID, string resourceAudience);

        /// <summary>
        /// Does the OAuth token exchange.
        /// </summary>
        /// <param name="authCode">The authorization code as received from the auth endpoint.</param>
        /// <param name="state">The state as received from the auth endpoint.</param>
        void DoOAuthTokenExchange(string authCode, string state);
    }
}
