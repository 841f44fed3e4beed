#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SourceCode.Security.OAuth;
#endregion

namespace SourceCode.Security.Identity.WebServices.DataContext
{
    /// <summary>
    /// Interface IOAuthDataContext
    /// </summary>
    public interface IOAuthDataContext
    {
        #region OAuth

        /// <summary>
        /// Gets an instance of <see cref="SourceCode.Security.OAuth.OAuthResource"/> by <paramref name="realmId"/> and <paramref name="clientId"/>.
        /// </summary>
        /// <param name="realmId">The realm identifier.</param>
        /// <param name="clientId">The client identifier used against the OAuth provider.</param>
        /// <returns>OAuthResource.</returns>
        OAuthResource GetOAuthResource(Guid realmId, string clientId);
        /// <summary>
        /// Gets an instance of <see cref="SourceCode.Security.OAuth.OAuthResource"/> by OAuth <paramref name="resourceId"/>.
        /// </summary>
        /// <param name="resourceId">The OAuth resource identifier.</param>
        /// <returns>OAuthResource.</returns>
        OAuthResource GetOAuthResource(Guid resourceId);

        /// <summary>
        /// Gets an instance of <see cref="SourceCode.Security.OAuth.OAuthSessionState"/> by a session <paramref name="sessionId"/>.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <returns>OAuthSessionState.</returns>
        OAuthSessionState GetOAuthSessionState(Guid sessionId);
        /// <summary>
        /// Gets a collection if user mappable resource values <paramref name="resourceName"/>. This will retrieve the User's OAuth authorization
        /// data in order to create a GUI mapping mechanism allowing user's to enhance their settings.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>List&lt;OAuthResourceValueEx&gt;.</returns>
        List<OAuthResourceValueEx> GetOAuthResourceValues(string resourceName);

        /// <summary>
        /// Saves the session state.
        /// </summary>
        /// <param name="resourceID">The resource identifier.</param>
        /// <param name="resourceAudience">The resource audience.</param>
        /// <param name="customValues">The custom values.</param>
        string SaveSessionState(Guid resourceID, String resourceAudience, Dictionary<string, string> customValues);

        /// <summary>
        /// Saves the session state.
        /// </summary>
        /// <param name="returnUrl">The return url.</param>
        /// <param name="customValues">The custom values.</param>
        string SaveSessionState(String returnUrl, NameValueCollection customValues);

        /// <summary>
        /// Deletes a previously stored <see cref="SourceCode.Security.OAuth.OAuthSessionState"/> by its <paramref name="sessionId"/>.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        void DeleteOAuthSessionState(Guid sessionId);

        /// <summary>
        /// Does the o authentication token exchange.
        /// </summary>
        /// <param name="authcode">The authcode.</param>
        /// <param name="state">The state.</param>
        void DoOAuthTokenExchange(String authcode, String state);

        #endregion
        /// <summary>
        /// This sits outside the OAuth region, so implementers supply it alongside the OAuth
        /// members as part of the same contract.
        /// </summary>
        string GetCurrentUser();
    }
}
