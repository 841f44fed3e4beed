/*
 * Declares the contract that the OAuth service exposes to its host. It extends IOAuthService with
 * token-expiration queries, building authorization requests, notification records and
 * session-state cleanup, and an event that carries an admin email subject and body about token
 * refresh.
 */
using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Collections.Generic;
using System.Net;

namespace SourceCode.Security.OAuth.Service
{
    /// <summary>
    /// Only one event kind exists, and its value starts at 1, not 0.
    /// </summary>
    public enum OAuthEventType { LastExpirationCheckEvent = 1 }

    public delegate void OnAdminTokenRefreshEventHandler(string emailSubject, string emailBody);

    public interface IOAuthServiceDelegate : IOAuthService
    {
        IEnumerable<RefreshTokenData> GetExpirationTokens(Guid defaultSessionPrimaryCredentialID);

        String GetAuthorizationRequest(OAuthResource oAuthResource, OAuthState oAuthState);

        event OnAdminTokenRefreshEventHandler OnAdminTokenRefreshEvent;

        NotificationData GetNotification(OAuthEventType eventType);

        void RemoveExpiredOAuthSessionStates();

        void UpdateNotification(NotificationData notification);

        /// <summary>
        /// Sends the data as the body of the request and returns the reply.
        /// </summary>
        WebResponse GetResponseFromWebRequest(WebRequest webRequest, byte[] data);
    }
}
