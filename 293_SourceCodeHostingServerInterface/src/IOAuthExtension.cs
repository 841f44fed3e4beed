using System;
using SourceCode.Security.OAuth;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IOAuthExtension interface.
    /// </summary>
    public interface IOAuthExtension
    {
        /// <summary>
        /// Gets a value indicating whether this instance is high trust.
        /// </summary>
        /// <value><c>true</c> if high trust; otherwise, <c>false</c>.</value>
        bool HighTrust { get; }
        /// <summary>
        /// The trust settings and IssuesUserToken are read-only flags of the extension.
        /// </summary>
        bool UseLowTrustForAppOnly { get; }
        bool IssuesUserToken { get; }
        /// <summary>
        /// appOnly asks for a token without a user. primaryOAuthToken is passed together with the
        /// primary credential id.
        /// </summary>
        OAuthToken IssueToken(Guid primaryCredentialID, OAuthResource oAuthResource, string resourceAudience, bool appOnly, OAuthToken primaryOAuthToken);
        /// <summary>
        /// Receives the resource, the state and the authorization endpoint, and returns the
        /// app-only endpoint as a string.
        /// </summary>
        string GetAppOnlyAuthorizationEndpoint(OAuthResource oAuthResource, OAuthState oAuthState, string authorizationEndpoint);
        string GetObjectID(string accessToken);
        string DecodeAccessToken(string accessToken);
        /// <summary>
        /// The OAuth service asks these of the extension of a resource as it builds its requests
        /// and reads the token responses (OAuthExtensionBase gives their defaults).
        /// </summary>
        bool IssuesAppOnlyToken { get; }
        OAuthToken DeserializeTokenResponse(System.Net.WebResponse response);
        string CustomizeAuthorizationRequest(string authorizationRequest, OAuthResource oAuthResource);
        System.Net.WebRequest CustomizeRefreshWebRequest(System.Net.WebRequest refreshRequest, OAuthResource oAuthResource);
        string CustomizeRefreshData(string refreshData, OAuthResource oAuthResource);
        System.Net.WebRequest CustomizeTokenWebRequest(System.Net.WebRequest tokenRequest, OAuthResource oAuthResource);
        string CustomizeTokenData(string tokenData, OAuthResource oAuthResource);
        OAuthToken IssueAppOnlyToken(OAuthResource oAuthResource, string resourceAudience);
        OAuthToken IssueUserToken(Guid primaryCredentialID, OAuthResource oAuthResource, string resourceAudience, string refreshToken);
        bool ValidateRefreshedAccessToken(OAuthResource oAuthResource, string oldAccessToken, string refreshedAccessToken);
        string BuildResourceAudience(OAuthResource oAuthResource, string resourceAudience);
    }
}
