/*
 * Wraps the OAuth management API for the controllers. It finds OAuth resources by client and
 * realm, reads and stores the session states that carry data from the authorization step to the
 * token step, and passes token exchanges through. Session lookups reject empty ids, missing
 * sessions and expired sessions, deleting an expired one before throwing. New session states are
 * built from caller values and stored, and their ids are returned in "N" format for use as the
 * OAuth state.
 */
using SourceCode.Security.Identity.WebServices.Common;
using SourceCode.Security.Identity.WebServices.Properties;
using SourceCode.Security.OAuth;
using SourceCode.Web.Api.Common.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace SourceCode.Security.Identity.WebServices.DataContext
{
    public class OAuthDataContext : IOAuthDataContext
    {
        private OAuthManagement _oauthMgmt;

        /// <summary>
        /// Created on first use and then reused for the life of this context.
        /// </summary>
        private OAuthManagement OAuthMgmt
        {
            get { return _oauthMgmt ?? (_oauthMgmt = ConnectionClass.GetBaseApi<OAuthManagement>()); }
        }

        /// <summary>
        /// Finds the resource whose client_id value equals the given client id, then requires that
        /// resource's entity_id to match the realm. It throws when either step fails.
        /// </summary>
        public OAuthResource GetOAuthResource(Guid realmId, string clientId)
        {
            DevLog.Debug($"{nameof(OAuthDataContext)}.{nameof(GetOAuthResource)}({realmId}, {clientId})");

            if (realmId == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(realmId));

            if (string.IsNullOrWhiteSpace(clientId))
                throw new ArgumentNullException(nameof(clientId));

            DevLog.Debug($"Retrieving list of OAuth Resources for this CALRELIO Server.");
            List<string> resourcesList = OAuthMgmt.GetListOfOAuthResources();
            OAuthResource oauthResource = null;

            DevLog.Debug($"Iterating through the collection: {string.Join(", ", resourcesList)}");
            foreach (string resourceName in resourcesList)
            {
                string oauthClientId = OAuthMgmt.GetOAuthResourceValue(resourceName, "client_id")?.AuthorizationValue;

                // The match is exact and case-sensitive, and the first matching resource in list
                // order wins.
                if (string.IsNullOrWhiteSpace(oauthClientId) || !oauthClientId.Equals(clientId))
                    continue;

                DevLog.Debug($"Found {resourceName} configured for {nameof(clientId)} ({clientId}).");
                oauthResource = OAuthMgmt.GetOAuthResource(resourceName);
                break;
            }

            if (null == oauthResource)
                throw new Exception(Resources.Common_InvalidClientID_Error);

            // The realm is compared in hyphenated form ignoring case, so an entity_id stored in
            // upper case still matches the lowercase text Guid.ToString produces.
            string oauthRealmId = OAuthMgmt.GetOAuthResourceValue(oauthResource.ResourceName, "entity_id").TokenValue;
            if (oauthRealmId.Equals(realmId.ToString(), StringComparison.InvariantCultureIgnoreCase))
                DevLog.Debug($"{nameof(realmId)} matched the OAuthResource's Token Value");
            else
                throw new Exception(Resources.Common_InvalidRealmID_Error);

            return oauthResource;
        }

        /// <summary>
        /// Only an empty id is rejected here; an unknown id is left to the management API.
        /// </summary>
        public OAuthResource GetOAuthResource(Guid resourceId)
        {
            if (resourceId == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(resourceId));

            return OAuthMgmt.GetOAuthResource(resourceId);
        }

        public List<OAuthResourceValueEx> GetOAuthResourceValues(string resourceName)
        {
            return OAuthMgmt.GetOAuthResourceValues(resourceName);
        }

        public OAuthSessionState GetOAuthSessionState(Guid sessionId)
        {
            if (sessionId == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(sessionId));

            var sessionState = OAuthMgmt.GetOAuthSessionState(sessionId);

            if (null == sessionState)
                throw new KeyNotFoundException(Resources.Common_OAuth_SessionStateNotFound_Error);

            // An expired session is removed before the error is thrown.
            if (sessionState.Expired)
            {
                OAuthMgmt.DeleteOAuthSessionState(sessionId);
                throw new InvalidOperationException(Resources.Common_OAuth_SessionExpired_Error);
            }

            return sessionState;
        }

        /// <summary>
        /// Copies the resource id, audience and custom values into a new session state and stores
        /// it. The new id comes back as 32 hex digits without hyphens, which Guid.TryParse accepts
        /// when it returns as state.
        /// </summary>
        public string SaveSessionState(Guid resourceID, string resourceAudience, Dictionary<string, string> customValues)
        {
            var sessionState = new OAuthSessionState();
            sessionState.OAuthState.ResourceID = resourceID;
            sessionState.OAuthState.ResourceAudience = resourceAudience;
            foreach (var item in customValues)
            {
                sessionState.OAuthState.CustomValues.Add(item.Key, item.Value);
            }

            return OAuthMgmt.AddOAuthSessionState(sessionState).ToString("N");
        }

        /// <summary>
        /// Builds a session state from a query-style collection. ResourceID and ResourceAudience
        /// fill the typed fields, every other non-null key becomes a custom value, and a return_uri
        /// is recorded whenever one is available.
        /// </summary>
        public string SaveSessionState(string url, NameValueCollection customValues)
        {
            var sessionState = new OAuthSessionState();

            foreach (string key in customValues.AllKeys.Where(key => key != null))
            {
                if (key.Equals("ResourceID"))
                {
                    // Guid.Parse throws FormatException for a value that is not a GUID.
                    sessionState.OAuthState.ResourceID = Guid.Parse(customValues["ResourceID"]);
                }
                else if (key.Equals("ResourceAudience"))
                {
                    sessionState.OAuthState.ResourceAudience = customValues["ResourceAudience"];
                }
                else if (key.Equals("return_uri"))
                {
                    // A return_uri value replaces the url argument, and a null value keeps the
                    // argument.
                    url = customValues["return_uri"] ?? url;
                    sessionState.OAuthState.CustomValues.Add("return_uri", HttpUtility.UrlDecode(url));
                }
                else
                {
                    // For a key with several values the collection returns them joined by commas,
                    // and that joined string is stored.
                    sessionState.OAuthState.CustomValues.Add(key.ToString(), customValues[key].ToString());
                }
            }

            // Covers a collection without a return_uri key. For example, url "%2Fhome" is stored
            // as CustomValues["return_uri"] = "/home"; a null url adds nothing.
            if (url != null && !customValues.AllKeys.Contains("return_uri"))
                sessionState.OAuthState.CustomValues.Add("return_uri", HttpUtility.UrlDecode(url));

            return OAuthMgmt.AddOAuthSessionState(sessionState).ToString("N");
        }

        public void DeleteOAuthSessionState(Guid sessionId)
        {
            OAuthMgmt.DeleteOAuthSessionState(sessionId);
        }

        /// <summary>
        /// The code and state are passed through unchanged; the token controller supplies the
        /// session id as the state.
        /// </summary>
        public void DoOAuthTokenExchange(string authcode, string state)
        {
            OAuthMgmt.DoOAuthTokenExchange(authcode, state);
        }

        /// <summary>
        /// Resolved through ConnectionClass for the current request; the token controller compares
        /// it with the users saved in the session.
        /// </summary>
        public string GetCurrentUser()
        {
            return ConnectionClass.GetCurrentUser();
        }
    }
}
