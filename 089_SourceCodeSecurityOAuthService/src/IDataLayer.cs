/*
 * Declares the storage and HTTP operations that the OAuth service layer depends on. It covers the
 * server allocation record, event notifications, resources and their types, identities, user and
 * app-only tokens, session state, and token replacement values. It also covers sending web
 * requests and reading tokens from their responses. ServerMonitor uses only AllocateServer.
 */
using System;
using System.Collections.Generic;
using System.Net;
namespace SourceCode.Security.OAuth.Service
{
    public interface IDataLayer
    {
        /// <summary>
        /// ServerMonitor calls this with both arguments null and treats the result as the current
        /// holder. To claim the slot, it passes the old holder and its own id, and counts the claim
        /// as won only when its own id comes back.
        /// </summary>
        int AllocateServer(int? oldID, int? newID);

        NotificationData GetNotification(OAuthEventType eventType);

        void UpdateNotification(NotificationData notification);

        void SetRefreshTokenInvalidUtc(OAuthIdentity oAuthIdentity, DateTime refreshTokenInvalidUtc);

        IEnumerable<RefreshTokenData> GetExpirationTokens(Guid defaultSessionPrimaryCredentialID);

        OAuthToken GetOAuthToken(OAuthIdentity oAuthIdentity, string resourceAudience);

        Guid GetOAuthResourceID(string resourceName);

        OAuthResource GetOAuthResource(Guid resourceID);

        OAuthResource GetOAuthResource(string resourceName);

        OAuthResourceType GetOAuthResourceType(string resourceTypeName);

        bool CheckOAuthIdentityExists(Guid resourceID, Guid primaryCredentialID);

        OAuthIdentity GetOAuthIdentity(Guid primaryCredentialID, Guid resourceID);

        bool CheckOAuthTokenExists(int oAuthIdentityID, string resourceAudience);

        OAuthToken GetOAuthAppOnlyToken(Guid resourceID, string resourceAudience);

        void AddOAuthToken(OAuthToken oAuthToken, bool appOnly);

        void AddOAuthIdentityAndToken(OAuthToken oAuthToken);

        void UpdateOAuthToken(OAuthToken oAuthToken, bool appOnly);

        void UpdateOAuthIdentity(OAuthIdentity oAuthIdentity);

        void SaveOAuthSessionState(OAuthSessionState state);

        OAuthSessionState GetOAuthSessionState(Guid sessionId);

        void DeleteOAuthSessionState(Guid sessionId);

        void RemoveExpiredOAuthSessionStates();

        WebResponse GetResponseFromWebRequest(WebRequest webRequest, byte[] data);

        OAuthToken GetOAuthTokenFromWebResponse(WebResponse response);

        List<OAuthTokenReplacementValue> GetOAuthTokenReplacementValues(Guid oAuthResourceID);
    }
}
