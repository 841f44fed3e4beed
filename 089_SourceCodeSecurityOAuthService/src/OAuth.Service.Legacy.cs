/*
 * Gets, caches and refreshes OAuth access tokens for configured resources, runs the
 * authorization-code exchange, and builds the authorization, token and refresh requests sent to
 * OAuth endpoints. GetOAuthToken is the main path. It loads the resource and settles the audience,
 * then asks the resource's extension, found through the security manager, whether the admin
 * credential gets an app-only token. Otherwise a user token is loaded from the data layer and
 * refreshed when it is near expiry. GetAuthorizationRequest saves a session state whose id becomes
 * the state parameter; DoOAuthTokenExchange later loads that state, posts the code, stores the
 * token and deletes the state. HTTP error bodies become OAuthError values, which the two handler
 * methods either retry (temporarily_unavailable, up to a configured count) or turn into thrown
 * exceptions, and all token writes go through one lock.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens.JWT;
using SourceCode.Hosting.Exceptions;
using OAuthErrorException = SourceCode.Hosting.Exceptions.AuthenticationException;

namespace SourceCode.Security.OAuth.Service
{
    /// <remarks>
    /// Values are form-encoded with System.Net's WebUtility: under Mono, System.Web's HttpUtility
    /// switches the process to the web configuration system, and the host server then no longer
    /// reads its own configuration file.
    /// </remarks>
    internal sealed class OAuthServiceLegacy : IOAuthServiceDelegate, IOAuthService
    {
        #region fields

        /// <summary>
        /// Supplies credentials, session lookups, OAuth extensions by name and host server
        /// configuration values.
        /// </summary>
        private ISecurityManager _securityManager;
        /// <summary>
        /// Persists resources, identities, tokens, session states and notifications, and also sends
        /// the HTTP requests and reads token responses.
        /// </summary>
        private IDataLayer _dataLayer;
        private ILogger _logger;
        /// <summary>
        /// Guid.Empty means "not looked up yet"; the property below fills it on first read.
        /// </summary>
        private Guid _defaultSessionPrimaryCredentialId = Guid.Empty;

        #endregion fields

        #region properties

        /// <summary>
        /// Resolves the primary credential of the default server session on first use and caches
        /// it. If the lookup itself yields Guid.Empty, the cache stays empty and the next read
        /// queries again. In this class it is read only for the debug line in
        /// GetOAuthAppOnlyTokenFromDB.
        /// </summary>
        private Guid DefaultSessionPrimaryCredentialId
        {
            get
            {
                if (_defaultSessionPrimaryCredentialId == Guid.Empty)
                {
                    // Get the primary credential that matches the default SourceCode.Hosting.Server security provider.
                    _defaultSessionPrimaryCredentialId = _securityManager.GetSessionPrimaryCredentials(_securityManager.GetDefaultServerSession()).ID;
                }

                return _defaultSessionPrimaryCredentialId;
            }
        }

        #endregion properties

        #region events

        /// <summary>
        /// Raised by HandleInvalidRefreshToken with a subject and a message body when a service
        /// user's refresh token is rejected and the notification delay has passed.
        /// </summary>
        public event OnAdminTokenRefreshEventHandler OnAdminTokenRefreshEvent;

        #endregion events

        #region helpers

        /// <summary>
        /// Serializes AddUpdateOAuthToken so its read-then-add-or-update steps for one token don't
        /// interleave with another thread in this instance; it has no effect across instances or
        /// processes.
        /// </summary>
        private object _syncLock = new object();

        #endregion helpers

        #region constructors

        /// <summary>
        /// Each dependency is checked here, so the rest of the class uses the fields without null
        /// checks.
        /// </summary>
        public OAuthServiceLegacy(ISecurityManager securityManager, IDataLayer dataLayer, ILogger logger)
        {
            if (securityManager == null) throw new ArgumentNullException("securityManager");
            if (dataLayer == null) throw new ArgumentNullException("dataLayer");
            if (logger == null) throw new ArgumentNullException("logger");

            _securityManager = securityManager;
            _dataLayer = dataLayer;
            _logger = logger;
        }

        #endregion constructors

        #region public api calls

        /// <summary>
        /// The resource name is passed to the data layer unchanged.
        /// </summary>
        public Guid GetOAuthResourceID(string resourceName)
        {
            return _dataLayer.GetOAuthResourceID(resourceName);
        }

        public OAuthResource GetOAuthResource(Guid resourceId)
        {
            return _dataLayer.GetOAuthResource(resourceId);
        }

        public OAuthResource GetOAuthResource(string resourceName)
        {
            // Two data-layer lookups: the name is first turned into an id, and the id then loads
            // the resource.
            return GetOAuthResource(GetOAuthResourceID(resourceName));
        }

        public OAuthToken GetOAuthAppOnlyToken(Guid resourceId, string resourceAudience, bool forceTokenRefresh)
        {
            // Uses the admin credential id, the same id that GetOAuthToken compares against. When
            // the resource has an extension, that makes the caller a service user, and an app-only
            // token is issued if the extension supports one.
            return GetOAuthToken(_securityManager.GetAdminUserCredentialID(), resourceId, resourceAudience, forceTokenRefresh);
        }

        /// <summary>
        /// Returns a token for the credential and resource, or throws. The audience is settled
        /// first (caller value, else the resource's "resource" token value, then the extension's
        /// rewrite). Next comes the choice between the app-only and user paths, and the result is
        /// logged in decoded form when an extension can decode it.
        /// </summary>
        public OAuthToken GetOAuthToken(Guid primaryCredentialId, Guid resourceId, string resourceAudience, bool forceTokenRefresh)
        {
            OAuthToken returnObject = null;
            OAuthResource oAuthResource = null;
            bool serviceUser = false;

            // Only the resource id is checked up front; the credential id is used as given.
            if (resourceId == Guid.Empty) throw new ArgumentException(Resources.Value_Not_Provided, "resourceId");
            _logger.LogDebugMessage(
                "SourceCode.Security.OAuth.Service.OAuthService.GetOAuthToken",
                string.Format(Resources.OAuth_Token_Requested,
                    primaryCredentialId.ToString(), resourceId.ToString(), resourceAudience ?? "(null)", forceTokenRefresh.ToString()));

            
            oAuthResource = _dataLayer.GetOAuthResource(resourceId);

            // Audience fallback: with a null or empty audience, the resource's "resource" token
            // value is used. If that entry is also missing, the audience stays null or empty.
            if (string.IsNullOrEmpty(resourceAudience))
            {
                OAuthResourceValue value = null;
                if (oAuthResource.TokenValues.TryGetValue("resource", out value))
                {
                    resourceAudience = value.Value;
                }
            }
            
            // Yields null when the resource names no extension, or when the registered object
            // doesn't implement IOAuthExtension.
            IOAuthExtension oAuthExtension = _securityManager.GetOAuthExtension(oAuthResource.Extension) as IOAuthExtension;

            if (oAuthExtension != null)
            {
                // Runs after the fallback, so the extension sees either the caller's audience or
                // the resource's default and can return a different one.
                resourceAudience = oAuthExtension.BuildResourceAudience(oAuthResource, resourceAudience);

                // If this is the default authenticated session user, then load the user token for that user account.
                Guid defaultSessionPrimaryCredentialId = _securityManager.GetAdminUserCredentialID();

                _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.GetOAuthToken", string.Format(Resources.Using_OAuthExtension, oAuthResource.Extension));
                _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.GetOAuthToken", string.Format("Default Session Credential: {0}", defaultSessionPrimaryCredentialId.ToString()));
                // serviceUser can only become true inside this branch, so without an extension
                // even the admin credential goes down the user-token path.
                if (primaryCredentialId.Equals(defaultSessionPrimaryCredentialId))
                {
                    serviceUser = true;
                }
            }
            else
                _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.GetOAuthToken", Resources.No_OAuthExtension_Found);

            _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.GetOAuthToken", string.Format(Resources.ServiceUser, serviceUser.ToString()));

            // App-only tokens need both conditions. A service user whose extension doesn't issue
            // app-only tokens still goes through IssueOAuthUserToken, which gets serviceUser so
            // that refresh failures can notify admins.
            if (serviceUser && ExtensionIssuesAppOnlyToken(oAuthResource.Extension))
            {
                returnObject = IssueOAuthAppOnlyToken(primaryCredentialId, oAuthResource, resourceAudience, forceTokenRefresh);
            }
            else
            {
                returnObject = IssueOAuthUserToken(primaryCredentialId, oAuthResource, resourceAudience, forceTokenRefresh, serviceUser);
            }

            // Callers never receive null from this method; a null result from either path becomes
            // an OAuthErrorException.
            if (returnObject == null) throw new OAuthErrorException("", Resources.Error_Issuing_Token, AuthExceptionCode.OAuthException, "OAuth");

            // The decode is only for the debug log. It returns null when no extension is
            // registered, and then nothing is logged.
            string decodedAccessToken = DecodeOAuthAccessToken(returnObject.AccessToken, oAuthResource, resourceAudience, primaryCredentialId, serviceUser);
            if (!string.IsNullOrEmpty(decodedAccessToken))
            {
                _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.GetOAuthToken", decodedAccessToken);
            }

            return returnObject;
        }

        /// <summary>
        /// Reads the stored app-only token for the resource and audience without contacting an
        /// endpoint or refreshing. Nothing here checks expiry, so the caller gets whatever the data
        /// layer returns, which may be null.
        /// </summary>
        public OAuthToken GetOAuthAppOnlyTokenFromDB(Guid resourceId, string resourceAudience)
        {
            if (resourceId == Guid.Empty)
            {
                throw new ArgumentException(Resources.Value_Not_Provided, "resourceId");
            }

            // Reading DefaultSessionPrimaryCredentialId here may trigger its first lookup through
            // the security manager. "(none)" stands in for the refresh flag, which this method
            // doesn't take.
            _logger.LogDebugMessage(
                "SourceCode.Security.OAuth.Service.OAuthService.GetOAuthAppOnlyTokenFromDB",
                string.Format(Resources.OAuth_Token_Requested,
                    DefaultSessionPrimaryCredentialId.ToString(),
                    resourceId.ToString(),
                    resourceAudience ?? "(null)",
                    "(none)"));

            var oAuthResource = _dataLayer.GetOAuthResource(resourceId);

            // Unlike GetOAuthToken, a missing resource is reported here as ArgumentNullException
            // before its token values are read.
            if (oAuthResource == null)
            {
                throw new ArgumentNullException("OAuthResource");
            }

            // Same fallback as GetOAuthToken, but the extension's BuildResourceAudience is not
            // applied here. The audience used as the lookup key can therefore differ from the one
            // GetOAuthToken would store under for the same input.
            if (string.IsNullOrEmpty(resourceAudience))
            {
                OAuthResourceValue value = null;
                if (oAuthResource.TokenValues.TryGetValue("resource", out value))
                {
                    resourceAudience = value.Value;
                }
            }

            var returnObject = _dataLayer.GetOAuthAppOnlyToken(resourceId, resourceAudience);
            return returnObject;
        }

        /// <summary>
        /// Completes the authorization-code flow started by GetAuthorizationRequest: the returned
        /// state string is the session-state id that identifies which credential, resource and
        /// audience the code belongs to.
        /// </summary>
        public void DoOAuthTokenExchange(string authCode, string stateSessionId)
        {
            OAuthToken oAuthToken = null;
            OAuthError oAuthError = null;


            Guid sessionId;
            // A state that isn't a GUID is rejected with FormatException before any storage is
            // touched.
            if (!Guid.TryParse(stateSessionId, out sessionId)) throw new FormatException(Resources.Invalid_Session_State_Id);

            OAuthSessionState oAuthSessionState = _dataLayer.GetOAuthSessionState(sessionId);
            // The state records the credential, resource and audience captured when the
            // authorization link was built.
            OAuthState oAuthState = oAuthSessionState.OAuthState;

            OAuthResource oAuthResource = _dataLayer.GetOAuthResource(oAuthState.ResourceID);


            int numberOfRetries = 0;
            bool retry = false;

            // The loop repeats only when HandleOAuthTokenError returns true, which happens for
            // temporarily_unavailable under the retry limit. Other errors throw out of the loop
            // and leave the session state stored.
            do
            {
                retry = false;
                // The audience is written into this resource object's TokenValues so that
                // GetTokenRequest sends it, replacing any configured "resource" entry for this
                // request.
                if (!string.IsNullOrEmpty(oAuthState.ResourceAudience))
                {
                    OAuthResourceValue rsource = new OAuthResourceValue();
                    rsource.Name = "resource";
                    rsource.Value = oAuthState.ResourceAudience;
                    rsource.UrlEncode = true;
                    oAuthResource.TokenValues["resource"] = rsource;
                }

                if (TryGetAuthorizationToken(oAuthResource, authCode, oAuthState, out oAuthToken, out oAuthError))
                {
                    // The token is tied to the credential, resource and audience from the state,
                    // because AddUpdateOAuthToken finds or creates the identity and token by those
                    // three values.
                    oAuthToken.PrimaryCredentialID = oAuthState.PrimaryCredentialID;
                    oAuthToken.ResourceID = oAuthState.ResourceID;
                    oAuthToken.ResourceAudience = oAuthState.ResourceAudience;
                    IOAuthExtension oAuthExtension = _securityManager.GetOAuthExtension(oAuthResource.Extension) as IOAuthExtension;
                    IOAuthExtension2 oAuthExtension2 = null;
                    oAuthExtension2 = oAuthExtension as IOAuthExtension2;
                    if (oAuthExtension != null)
                    {
                        try
                        {
                            // IOAuthExtension2's GetObjectID is preferred when implemented. A
                            // NotImplementedException leaves ObjectID as the deserializer set it.
                            oAuthToken.ObjectID = oAuthExtension2 == null ? oAuthExtension.GetObjectID(oAuthToken.AccessToken) : oAuthExtension2.GetObjectID(oAuthToken.AccessToken);
                        }
                        catch (NotImplementedException) { }
                    }
                    // Stored as a user token (appOnly false), so an identity is created for the
                    // credential and resource if none exists yet.
                    AddUpdateOAuthToken(oAuthToken, false);

                    string decodedAccessToken = DecodeOAuthAccessToken(oAuthToken.AccessToken, oAuthResource, oAuthState.ResourceAudience, oAuthToken.PrimaryCredentialID, false);
                    if (!string.IsNullOrEmpty(decodedAccessToken))
                    {
                        _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.DoOAuthTokenExchange", decodedAccessToken);
                    }

                    // Remove the session state object.
                    if (oAuthSessionState != null)
                    {
                        // The state is deleted only after the token has been stored, so it is
                        // consumed by one successful exchange.
                        _dataLayer.DeleteOAuthSessionState(oAuthSessionState.SessionId);
                    }
                }
                else
                {
                    // numberOfRetries is passed by reference so the count carries across loop
                    // iterations.
                    retry = HandleOAuthTokenError(oAuthError, oAuthState, ref numberOfRetries);
                }
            } while (retry);
        }

        public string GetTokenRequest(OAuthResource oAuthResource, string authorizationCode)
        {
            StringBuilder queryString = new StringBuilder();
            bool isFirst = true;

            foreach (System.Collections.Generic.KeyValuePair<string, OAuthResourceValue> pair in oAuthResource.TokenValues)
            {
                if (!string.IsNullOrEmpty(pair.Value.Value))
                {
                    string formatString;
                    // Only the first pair written gets no leading '&'; skipped empty entries don't
                    // count as first.
                    if (isFirst)
                    {
                        formatString = "{0}={1}";
                        isFirst = false;
                    }
                    else
                    {
                        formatString = "&{0}={1}";
                    }

                    if (pair.Value.UrlEncode)
                    {
                        queryString.AppendFormat(formatString, pair.Value.Name, WebUtility.UrlEncode(pair.Value.Value));
                    }
                    else
                    {
                        queryString.AppendFormat(formatString, pair.Value.Name, pair.Value.Value);
                    }
                }
            }
            if (!string.IsNullOrEmpty(authorizationCode))
            {
                // The code is always URL-encoded, whatever the UrlEncode flags of the token values
                // say.
                queryString.AppendFormat("&code={0}", WebUtility.UrlEncode(authorizationCode));
            }

            return queryString.ToString();
        }

        public WebResponse GetResponseFromWebRequest(WebRequest webRequest, byte[] data)
        {
            // The data layer writes the body bytes to the request and returns the response.
            return _dataLayer.GetResponseFromWebRequest(webRequest, data);
        }

        /// <summary>
        /// Posts the data to the endpoint, with the access token as a bearer token for the
        /// resource when one is given, and reads the token from the reply.
        /// </summary>
        public OAuthToken GetOAuthTokenFromWebRequest(Uri oAuthEndpoint, byte[] data, string resource, string accessToken)
        {
            return _dataLayer.GetOAuthTokenFromWebResponse(GetResponseFromWebRequest(BuildOAuthWebRequest(oAuthEndpoint, resource, accessToken), data));
        }

        public OAuthToken GetOAuthTokenBySession(string sessionCookie, Guid resourceId, string resourceAudience, bool forceTokenRefresh)
        {
            // The session cookie is resolved to its primary credential before the common token
            // path runs.
            return GetOAuthToken(_securityManager.GetSessionPrimaryCredentials(sessionCookie).ID, resourceId, resourceAudience, forceTokenRefresh);
        }

        public OAuthToken GetOAuthTokenByFQN(string fqn, Guid resourceId, string resourceAudience, bool forceTokenRefresh)
        {
            // The fully qualified name is resolved to a credential id and then to its primary
            // credential id, which comes back as a string. The Guid constructor throws
            // FormatException if that string is not a GUID.
            return GetOAuthToken(new Guid(_securityManager.GetPrimaryCredentialID(_securityManager.GetCredentialID(fqn))), resourceId, resourceAudience, forceTokenRefresh);
        }

        /// <summary>
        /// Builds the user-facing authorization link: a '?'-prefixed query from
        /// AuthorizationValues, then a state parameter naming a newly saved session state, placed
        /// after the chosen endpoint. An IOAuthExtension2 may rewrite both the endpoint and the
        /// query before they are joined.
        /// </summary>
        public string GetAuthorizationRequest(OAuthResource oAuthResource, OAuthState oAuthState)
        {
            StringBuilder queryString = new StringBuilder();
            bool isFirst = true;

            foreach (System.Collections.Generic.KeyValuePair<string, OAuthResourceValue> kp in oAuthResource.AuthorizationValues)
            {
                if (!string.IsNullOrEmpty(kp.Value.Value))
                {
                    string formatString;
                    if (isFirst)
                    {
                        // The first written pair starts the query string with '?'; later pairs use
                        // '&'.
                        formatString = "?{0}={1}";
                        isFirst = false;
                    }
                    else
                    {
                        formatString = "&{0}={1}";
                    }
                    if (kp.Value.UrlEncode)
                    {
                        queryString.AppendFormat(formatString, kp.Value.Name, WebUtility.UrlEncode(kp.Value.Value));
                    }
                    else
                    {
                        queryString.AppendFormat(formatString, kp.Value.Name, kp.Value.Value);
                    }
                }
            }

            OAuthSessionState oAuthSessionState = new OAuthSessionState();
            // A random id per call, so each link gets its own stored state; DoOAuthTokenExchange
            // loads it by this id when the code comes back.
            oAuthSessionState.SessionId = Guid.NewGuid();
            oAuthSessionState.OAuthState = oAuthState;

            // The state is saved before the link is returned, so it exists by the time the
            // provider redirects with the code.
            _dataLayer.SaveOAuthSessionState(oAuthSessionState);
            queryString.AppendFormat("&state={0}", oAuthSessionState.SessionId);

            var param = queryString.ToString();

            string authorizationEndpoint;
            // The host-server endpoint replaces the resource's own authorization endpoint when the
            // flag is set.
            if (oAuthResource.UseHostServerAuthorizationEndpoint)
            {
                authorizationEndpoint = oAuthResource.HostServerAuthorizationEndpoint;
            }
            else
            {
                authorizationEndpoint = oAuthResource.AuthorizationEndpoint;
            }

            // Only IOAuthExtension2 implementers can customize the link. Both calls share one try,
            // so a NotImplementedException from the endpoint call also skips the request
            // customization. A blank returned query keeps the one built above.
            if (false == string.IsNullOrWhiteSpace(oAuthResource.Extension))
            {
                IOAuthExtension oAuthExtension = _securityManager.GetOAuthExtension(oAuthResource.Extension) as IOAuthExtension;
                IOAuthExtension2 oAuthExtension2 = oAuthExtension as IOAuthExtension2;

                if (oAuthExtension2 != null)
                {
                    try
                    {
                        authorizationEndpoint = oAuthExtension2.CustomizeAuthorizationEndpoint(authorizationEndpoint, oAuthResource);
                        string returned = oAuthExtension2.CustomizeAuthorizationRequest(param, oAuthResource);
                        if (false == string.IsNullOrWhiteSpace(returned))
                        {
                            param = returned;
                        }
                    }
                    catch (NotImplementedException) { }
                }
            }

            // Plain concatenation: the query already starts with '?' (or '&state=' when no
            // authorization value was written), so an endpoint that already carries a query string
            // gets a second '?'.
            return authorizationEndpoint + param;
        }

        /// <summary>
        /// Produces a log line for a token, or null when the resource's extension isn't registered.
        /// For audience "aud" and a user credential the text reads: the localized header, then
        /// ResourceAudience='aud' CredentialID='&lt;guid&gt;' : &lt;decoded token&gt;.
        /// </summary>
        public string DecodeOAuthAccessToken(string accessToken, OAuthResource oAuthResource, string oAuthResourceAudience, Guid credentialId, bool serviceUser)
        {
            string returnObject = null;

            IOAuthExtension oAuthExtension = _securityManager.GetOAuthExtension(oAuthResource.Extension) as IOAuthExtension;
            if (oAuthExtension != null)
            {
                StringBuilder returnText = new StringBuilder(string.Format(Resources.Decoded_OAuth_Token, oAuthResource.ResourceName));
                if (!string.IsNullOrEmpty(oAuthResourceAudience))
                {
                    returnText.AppendFormat(" ResourceAudience='{0}'", oAuthResourceAudience);
                }
                if (credentialId != Guid.Empty)
                {
                    // The credential is left out for app-only tokens, which the app-only path
                    // issues with an empty credential, and for Guid.Empty.
                    if (!serviceUser || !ExtensionIssuesAppOnlyToken(oAuthResource.Extension))
                    {
                        returnText.AppendFormat(" CredentialID='{0}'", credentialId.ToString());
                    }
                }
                returnText.AppendFormat(" : {0}", oAuthExtension.DecodeAccessToken(accessToken));

                returnObject = returnText.ToString();
            }
            return returnObject;
        }

        public NotificationData GetNotification(OAuthEventType eventType)
        {
            return _dataLayer.GetNotification(eventType);
        }

        public void UpdateNotification(NotificationData notification)
        {
            _dataLayer.UpdateNotification(notification);
        }

        public IEnumerable<RefreshTokenData> GetExpirationTokens(Guid defaultSessionPrimaryCredentialID)
        {
            return _dataLayer.GetExpirationTokens(defaultSessionPrimaryCredentialID);
        }

        /// <summary>
        /// In this class a session state is deleted only after a successful exchange; states left
        /// by abandoned or failed flows are cleared by this data-layer sweep.
        /// </summary>
        public void RemoveExpiredOAuthSessionStates()
        {
            _dataLayer.RemoveExpiredOAuthSessionStates();
        }

        #endregion public api calls

        #region private api calls

        /// <summary>
        /// Classifies a failed authorization-code exchange. It returns true only for
        /// temporarily_unavailable while under the retry limit, returns false for a null error, and
        /// throws OAuthErrorException in every other case. The serialized error is attached as
        /// CustomData.
        /// </summary>
        internal bool HandleOAuthTokenError(OAuthError oAuthError, OAuthState oAuthState, ref int numberOfRetries)
        {
            string customData;
            bool retry = false;
            bool doNotRetryMessage = false;
            int oAuthErrorRetryTries;
            // The limit comes from the host configuration key [OAUTH_ERROR_RETRIES], defaulting to
            // 3 when missing or non-numeric. With 3, errors seen at counts 0, 1 and 2 retry, and
            // the fourth consecutive error (count 3) throws, so at most four requests are made.
            if (!int.TryParse(_securityManager.GetHostServerConfigurationValue("[OAUTH_ERROR_RETRIES]"), out oAuthErrorRetryTries)) { oAuthErrorRetryTries = 3; }

            if (oAuthError != null)
            {
                if (!string.IsNullOrWhiteSpace(oAuthError.Error))
                {
                    // Error codes that a repeat of the same request would not change are thrown at
                    // once, with details.
                    if (oAuthError.Error.Equals("invalid_grant", StringComparison.OrdinalIgnoreCase) ||
                        oAuthError.Error.Equals("interaction_required", StringComparison.OrdinalIgnoreCase) ||
                        oAuthError.Error.Equals("invalid_resource", StringComparison.OrdinalIgnoreCase))
                    {
                        doNotRetryMessage = true;
                    }
                    else if (oAuthError.Error.Equals("temporarily_unavailable", StringComparison.OrdinalIgnoreCase))
                    {
                        // Equality rather than greater-or-equal: the count is only ever
                        // incremented by one from zero, so it reaches the limit exactly.
                        if (numberOfRetries == oAuthErrorRetryTries)
                        {
                            doNotRetryMessage = true;
                        }
                        else
                        {
                            numberOfRetries++;
                            retry = true;
                        }
                    }
                    else
                    {
                        doNotRetryMessage = true;
                    }
                }
                else
                {
                    // A response without an error code but with a message throws that message;
                    // with neither, the generic OAuth_Error text is used.
                    if (!string.IsNullOrEmpty(oAuthError.Message))
                    {
                        customData = oAuthError.Message;
                        throw new OAuthErrorException(string.Empty, customData, AuthExceptionCode.OAuthException, "OAuth") { CustomData = OAuthError.WriteToXmlString(oAuthError) };
                    }
                    else
                    {
                        customData = Resources.OAuth_Error;
                        throw new OAuthErrorException(string.Empty, customData, AuthExceptionCode.OAuthException, "OAuth") { CustomData = OAuthError.WriteToXmlString(oAuthError) };
                    }
                }

                if (doNotRetryMessage)
                {
                    // The detail text combines the provider's error and description with the
                    // resource, credential and audience from the state, so the log shows which
                    // authorization failed.
                    customData = string.Format(Resources.OAuth_Error_Detail,
                        oAuthError.Error,
                        oAuthError.ErrorDescription,
                        oAuthState.ResourceID,
                        oAuthState.PrimaryCredentialID,
                        oAuthState.ResourceAudience);
                    throw new OAuthErrorException(string.Empty, customData, AuthExceptionCode.OAuthException, "OAuth") { CustomData = OAuthError.WriteToXmlString(oAuthError) };
                }
            }

            return retry;
        }

        /// <summary>
        /// The refresh-token counterpart of HandleOAuthTokenError. invalid_grant and
        /// interaction_required mean the refresh token is no longer usable, so they end in an
        /// authorization-required exception carrying a fresh link instead of a plain error.
        /// invalid_resource, unknown codes and retries past the limit throw details.
        /// </summary>
        internal bool HandleOAuthRefreshTokenError(OAuthError oAuthError, OAuthToken oAuthToken, OAuthResource oAuthResource, OAuthIdentity oAuthIdentity, bool serviceUser, ref int numberOfRetries)
        {
            string customData;
            bool retry = false;
            bool doNotRetryMessage = false;
            int oAuthErrorRetryTries;
            // Same [OAUTH_ERROR_RETRIES] setting and default of 3 as the authorization-code
            // handler.
            if (!int.TryParse(_securityManager.GetHostServerConfigurationValue("[OAUTH_ERROR_RETRIES]"), out oAuthErrorRetryTries)) { oAuthErrorRetryTries = 3; }

            if (oAuthError != null)
            {
                if (!string.IsNullOrWhiteSpace(oAuthError.Error))
                {
                    if (oAuthError.Error.Equals("invalid_grant", StringComparison.OrdinalIgnoreCase) ||
                        oAuthError.Error.Equals("interaction_required", StringComparison.OrdinalIgnoreCase))
                    {
                        if (serviceUser)
                        {
                            // For a service user, HandleInvalidRefreshToken may raise
                            // OnAdminTokenRefreshEvent with a re-authorization link before the
                            // exception below is thrown.
                            HandleInvalidRefreshToken(oAuthResource, oAuthToken.PrimaryCredentialID, oAuthToken.ResourceAudience, oAuthIdentity);
                        }

                        OAuthErrorException ex = new OAuthErrorException(string.Empty, Resources.OAuth_Token_Requires_Authorization, AuthExceptionCode.OAuthAuthorizationRequired, "OAuth", null) { CustomData = OAuthError.WriteToXmlString(oAuthError) };
                        // ThrowOAuthException always throws, so this branch never reaches the
                        // doNotRetryMessage check. The inner exception's CustomData holds XML
                        // rather than a URL, so the authorization link replaces it there.
                        ThrowOAuthException(oAuthToken.PrimaryCredentialID, oAuthResource, oAuthToken.ResourceAudience, ex);
                    }
                    else if (oAuthError.Error.Equals("invalid_resource", StringComparison.OrdinalIgnoreCase))
                    {
                        doNotRetryMessage = true;
                    }
                    else if (oAuthError.Error.Equals("temporarily_unavailable", StringComparison.OrdinalIgnoreCase))
                    {
                        if (numberOfRetries == oAuthErrorRetryTries)
                        {
                            doNotRetryMessage = true;
                        }
                        else
                        {
                            numberOfRetries++;
                            retry = true;
                        }
                    }
                    else
                    {
                        doNotRetryMessage = true;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(oAuthError.Message))
                    {
                        customData = oAuthError.Message;
                        throw new OAuthErrorException(string.Empty, customData, AuthExceptionCode.OAuthException, "OAuth") { CustomData = OAuthError.WriteToXmlString(oAuthError) };
                    }
                    else
                    {
                        customData = Resources.OAuth_Error;
                        throw new OAuthErrorException(string.Empty, customData, AuthExceptionCode.OAuthException, "OAuth") { CustomData = OAuthError.WriteToXmlString(oAuthError) };
                    }
                }

                if (doNotRetryMessage)
                {
                    // The identifiers come from the token being refreshed, since there is no
                    // OAuthState in the refresh path.
                    customData = string.Format(Resources.OAuth_Error_Detail,
                        oAuthError.Error,
                        oAuthError.ErrorDescription,
                        oAuthToken.ResourceID,
                        oAuthToken.PrimaryCredentialID,
                        oAuthToken.ResourceAudience);

                    throw new OAuthErrorException(string.Empty, customData, AuthExceptionCode.OAuthException, "OAuth") { CustomData = OAuthError.WriteToXmlString(oAuthError) };
                }
            }

            return retry;
        }

        /// <summary>
        /// Every token and refresh call starts from this POST with a form-encoded content type; the
        /// body is written later by GetResponseFromWebRequest. The user agent is a fixed prefix
        /// plus the machine name.
        /// </summary>
        internal WebRequest BuildOAuthWebRequest(Uri oAuthEndpoint, string resource = null, string accessToken = null)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(oAuthEndpoint);
            httpWebRequest.UserAgent = "K2HostServer_OAuth_" + Environment.MachineName + "/1";
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";

            // The bearer Authorization and Resource headers are added only together, and only when
            // an access token is given; the token and refresh calls in this class pass none.
            if (!string.IsNullOrEmpty(accessToken))
            {
                httpWebRequest.Headers.Add("Authorization", "Bearer " + accessToken);
                httpWebRequest.Headers.Add("Resource", resource);
            }

            return httpWebRequest;
        }

        #region exception handling

        /// <summary>
        /// Always throws an OAuthAuthorizationRequired exception whose CustomData holds an authorization
        /// link, so the user can authorize the resource again. A new session state is saved for
        /// that link.
        /// </summary>
        internal void ThrowOAuthException(Guid primaryCredentialId, OAuthResource oAuthResource, string resourceAudience, Exception innerException)
        {
            // Logged under the GetOAuthToken source name, whichever method calls it.
            _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.GetOAuthToken", string.Format(Resources.Need_OAuth_Authorization, primaryCredentialId.ToString(), oAuthResource.ResourceID.ToString()));
            OAuthState oAuthState = new OAuthState(primaryCredentialId, oAuthResource.ResourceID, resourceAudience);
            // The audience is written into the passed resource's AuthorizationValues, so the link
            // asks for that audience and the resource object stays changed afterwards.
            if (!string.IsNullOrEmpty(resourceAudience))
            {
                OAuthResourceValue rsource = new OAuthResourceValue();
                rsource.Name = "resource";
                rsource.Value = resourceAudience;
                rsource.UrlEncode = true;
                oAuthResource.AuthorizationValues["resource"] = rsource;
            }

            string customData = GetAuthorizationRequest(oAuthResource, oAuthState);

            if (innerException != null)
            {
                // innerException must be null or an OAuthErrorException, since it is cast without
                // a check. Its CustomData is replaced by the new link unless it already holds an
                // absolute, well-formed URL.
                if (!this.IsValidURL(((OAuthErrorException)innerException).CustomData))
                {
                    ((OAuthErrorException)innerException).CustomData = customData;
                }
            }

            OAuthErrorException exception = new OAuthErrorException(string.Empty, Resources.OAuth_Token_Requires_Authorization, AuthExceptionCode.OAuthAuthorizationRequired, "OAuth", innerException);

            // Filled here when constructing the exception left CustomData empty, so callers always
            // find the authorization link in it.
            if (string.IsNullOrEmpty(exception.CustomData))
            {
                exception.CustomData = customData;
            }

            throw exception;
        }

        internal bool IsValidURL(string url)
        {
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return false;
            }
            return true;
        }

        #endregion exception handling

        #region token issuing

        /// <summary>
        /// Returns the stored app-only token for the resource and audience, or issues and stores a
        /// new one through the extension. A refresh is triggered when it is forced, when the stored
        /// access token is empty, when the stored expiry is less than 60 seconds away, or when the
        /// token's own exp claim is within 60 seconds.
        /// </summary>
        internal OAuthToken IssueOAuthAppOnlyToken(Guid primaryCredentialId, OAuthResource oAuthResource, string resourceAudience, bool forceTokenRefresh)
        {
            OAuthToken returnObject = null;
            bool needsTokenRefresh = forceTokenRefresh;

            _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.IssueOAuthAppOnlyToken", string.Format(Resources.Issue_AppOnly_OAuth_Token, primaryCredentialId.ToString(), oAuthResource.ResourceID.ToString(), resourceAudience, forceTokenRefresh.ToString()));
            returnObject = _dataLayer.GetOAuthAppOnlyToken(oAuthResource.ResourceID, resourceAudience);

            if (returnObject != null)
            {
                if (string.IsNullOrEmpty(returnObject.AccessToken))
                {
                    _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.IssueOAuthAppOnlyToken", string.Format(Resources.App_Only_Token_Invalid, oAuthResource.ResourceID.ToString()));
                    needsTokenRefresh = true;
                }
                else
                {
                    _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.IssueOAuthAppOnlyToken", string.Format(Resources.App_Only_Token_Found, oAuthResource.ResourceID.ToString()));
                }

                // Stored expiry: TokenUpdatedUtc plus ExpiresIn minus 60 seconds. A token updated
                // at 10:00 with ExpiresIn 3600 counts as expired from 10:59:00; with ExpiresIn 30
                // the threshold lies before the update time, so it is always refreshed.
                if (DateTime.Compare(DateTime.UtcNow, returnObject.TokenUpdatedUtc.AddSeconds(returnObject.ExpiresIn - 60)) >= 0)
                {
                    needsTokenRefresh = true;
                }

                if (!needsTokenRefresh)
                {
                    string exp = "";
                    // The exp claim is checked only when nothing else has asked for a refresh.
                    // Tokens that don't parse as a JWT make TryGetAccessTokenValue return false,
                    // so they rely on the stored expiry alone.
                    if (this.TryGetAccessTokenValue(returnObject.AccessToken, "exp", out exp))
                    {
                        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        long @long = -1L;

                        // exp is seconds since the Unix epoch. A claim pointing 45 seconds ahead
                        // of now is within the 60-second window and forces a refresh; a negative
                        // or non-numeric exp is ignored.
                        if ((long.TryParse(exp, out @long) && @long > -1L) && epoch.AddSeconds((double)@long) <= DateTime.UtcNow.AddSeconds(60))
                        {
                            _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.IssueOAuthAppOnlyToken", Resources.Refreshing_skewed_token);
                            needsTokenRefresh = true;
                        }
                    }
                }
            }

            if (returnObject == null || needsTokenRefresh)
            {
                if (needsTokenRefresh)
                {
                    _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.IssueOAuthAppOnlyToken", string.Format(Resources.Refreshing_App_Only_Token, oAuthResource.ResourceID.ToString()));
                }
                try
                {
                    // App-only tokens are issued with Guid.Empty as the credential. Any failure
                    // from the extension surfaces as an OAuthErrorException wrapping the original
                    // error.
                    returnObject = IssueOAuthTokenFromExtension(Guid.Empty, oAuthResource, resourceAudience, true, null);
                }
                catch (Exception ex)
                {
                    throw new OAuthErrorException(string.Empty, Resources.Error_Issuing_App_Only_Token, AuthExceptionCode.OAuthException, "OAuth", ex);
                }

                // A null result is neither stored nor replaced by the old token; GetOAuthToken
                // then throws Error_Issuing_Token.
                if (returnObject != null)
                {
                    AddUpdateOAuthToken(returnObject, true);
                }
            }
            return returnObject;
        }

        /// <summary>
        /// Reads the first claim of the given type from the access token parsed as a JWT and
        /// converts it to T with Convert.ChangeType. For example, an exp claim of "1234" read as
        /// string yields true and "1234". Any failure, such as a blank or non-JWT token, a missing
        /// claim or a failed conversion, returns false with value left at default(T).
        /// </summary>
        public bool TryGetAccessTokenValue<T>(string accessToken, string claimType, out T value)
        {
            value = default(T);
            bool isValid = false;

            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                try
                {
                    var accessTokenString = accessToken;
                    var handler = new JWTSecurityToken(accessTokenString);

                    var claim = from c in handler.Claims
                                where c.Type == claimType
                                select c;

                    // When no claim matches, FirstOrDefault yields null and reading Value throws;
                    // the empty catch turns that into a false result.
                    if (false == string.IsNullOrEmpty(claim.FirstOrDefault().Value))
                    {
                        value = (T)Convert.ChangeType(claim.FirstOrDefault().Value, typeof(T));
                        isValid = true;
                    }
                }
                catch { }
            }

            return isValid;
        }


        /// <summary>
        /// Returns the stored user token for the credential, resource and audience, refreshing it
        /// through the refresh endpoint or the extension when needed. It throws an
        /// authorization-required exception when the user has to authorize again. serviceUser is
        /// passed on only so that refresh failures can notify admins.
        /// </summary>
        internal OAuthToken IssueOAuthUserToken(Guid primaryCredentialId, OAuthResource oAuthResource, string resourceAudience, bool forceTokenRefresh, bool serviceUser)
        {
            OAuthToken oAuthToken = null;
            OAuthError oAuthError = null;
            int numberOfRetries = 0;

            _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.IssueOAuthUserToken", string.Format(Resources.Issue_User_OAuth_Token, primaryCredentialId.ToString(), oAuthResource.ResourceID.ToString(), resourceAudience, forceTokenRefresh.ToString()));
            OAuthIdentity oAuthIdentity = _dataLayer.GetOAuthIdentity(primaryCredentialId, oAuthResource.ResourceID);
            // No identity means this credential has never completed authorization for the
            // resource. Only an extension that issues user tokens can stand in for that.
            if (oAuthIdentity == null)
            {
                if (ExtensionIssuesUserToken(oAuthResource.Extension))
                {
                    oAuthToken = IssueOAuthTokenFromExtension(primaryCredentialId, oAuthResource, resourceAudience, false, null);
                    AddUpdateOAuthToken(oAuthToken, false);
                    return oAuthToken;
                }

                // ThrowOAuthException always throws, so below this point oAuthIdentity is never
                // null.
                ThrowOAuthException(primaryCredentialId, oAuthResource, resourceAudience, null);
            }
            else
            {
                oAuthToken = _dataLayer.GetOAuthToken(oAuthIdentity, resourceAudience);
            }

            if (oAuthToken == null)
            {
                // No token yet for this audience: a blank token is built from the identity. Its
                // empty AccessToken forces the refresh below, which uses the identity's refresh
                // token.
                oAuthToken = new OAuthToken();
                oAuthToken.OAuthIdentityID = oAuthIdentity.ID;
                oAuthToken.ResourceID = oAuthIdentity.ResourceID;
                oAuthToken.PrimaryCredentialID = oAuthIdentity.PrimaryCredentialID;
                oAuthToken.ObjectID = oAuthIdentity.ObjectID;
                oAuthToken.RefreshToken = oAuthIdentity.RefreshToken;
            }


            if (string.IsNullOrEmpty(oAuthToken.AccessToken))
            {
                _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.IssueOAuthUserToken", string.Format(Resources.Token_Invalid, oAuthResource.ResourceID.ToString()));
                forceTokenRefresh = true;
            }

            // Same 60-second early expiry as the app-only path: TokenUpdatedUtc plus ExpiresIn
            // minus 60 seconds.
            if (forceTokenRefresh || DateTime.Compare(DateTime.UtcNow, oAuthToken.TokenUpdatedUtc.AddSeconds(oAuthToken.ExpiresIn - 60)) >= 0)
            {
                _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.IssueOAuthUserToken", string.Format(Resources.Refreshing_Token, primaryCredentialId.ToString(), oAuthResource.ResourceID.ToString()));

                // Resource types with a nonzero refresh-token expiration depend on a refresh
                // token. Without one on the identity, the user must authorize again unless the
                // extension issues tokens. Types with a zero expiration go straight to the refresh
                // attempt below.
                if (ResourceTypeHasRefreshToken(oAuthResource.ResourceType) && string.IsNullOrEmpty(oAuthIdentity.RefreshToken))
                {
                    if (ExtensionIssuesUserToken(oAuthResource.Extension))
                    {
                        oAuthToken = IssueOAuthTokenFromExtension(primaryCredentialId, oAuthResource, resourceAudience, false, null);
                        AddUpdateOAuthToken(oAuthToken, false);
                        return oAuthToken;
                    }

                    ThrowOAuthException(primaryCredentialId, oAuthResource, resourceAudience, null);
                }
                else
                {
                    if (ExtensionIssuesUserToken(oAuthResource.Extension))
                    {
                        // The extension receives the identity's refresh token. A null result is
                        // returned unsaved, and GetOAuthToken reports it as an error.
                        oAuthToken = IssueOAuthTokenFromExtension(primaryCredentialId, oAuthResource, resourceAudience, false, oAuthIdentity.RefreshToken);
                        if (oAuthToken != null)
                        {
                            AddUpdateOAuthToken(oAuthToken, false);
                        }

                        return oAuthToken;
                    }

                    bool retry = false;
                    // Kept so the extension can compare the old and new access tokens after a
                    // refresh.
                    string oldAccessToken = oAuthToken.AccessToken;

                    do
                    {

                        retry = false;
                        if (!string.IsNullOrEmpty(resourceAudience))
                        {
                            OAuthResourceValue rsource = new OAuthResourceValue();
                            rsource.Name = "resource";
                            rsource.Value = resourceAudience;
                            rsource.UrlEncode = true;
                            // Written into this resource object's RefreshValues so that
                            // GetRefreshRequest sends the audience on every attempt.
                            oAuthResource.RefreshValues["resource"] = rsource;
                        }

                        // The token is updated in place through the ref parameter, keeping its
                        // identity id and other stored fields.
                        if (TryRefreshToken(oAuthResource, ref oAuthToken, out oAuthError))
                        {
                            bool addUpdate = true;
                            oAuthToken.ResourceAudience = resourceAudience;

                            IOAuthExtension oAuthExtension = _securityManager.GetOAuthExtension(oAuthResource.Extension) as IOAuthExtension;
                            if (oAuthExtension != null)
                            {
                                oAuthToken.ObjectID = oAuthExtension.GetObjectID(oAuthToken.AccessToken);
                                // When the extension rejects the refreshed token, it is still
                                // returned but not stored. The next call then starts again from
                                // the stored data.
                                addUpdate = oAuthExtension.ValidateRefreshedAccessToken(oAuthResource, oldAccessToken, oAuthToken.AccessToken);
                            }

                            if (addUpdate)
                            {
                                AddUpdateOAuthToken(oAuthToken, false);
                            }
                        }
                        else
                        {
                            // Returns true only for temporarily_unavailable under the retry limit;
                            // every other error throws from the handler and ends the loop.
                            retry = HandleOAuthRefreshTokenError(oAuthError, oAuthToken, oAuthResource, oAuthIdentity, serviceUser, ref numberOfRetries);
                        }
                    } while (retry);
                }
            }
            else
            {
                _logger.LogDebugMessage("SourceCode.Security.OAuth.Service.OAuthService.IssueOAuthUserToken", string.Format(Resources.Token_Found_For_Credential, primaryCredentialId.ToString(), oAuthResource.ResourceID.ToString()));
            }

            return oAuthToken;
        }

        /// <summary>
        /// Notifies admins, at most once per the resource type's InvalidMessageDelayMinutes, that a
        /// refresh token was rejected. The body is the type's InvalidMessage plus a new
        /// authorization link. With a 60-minute delay and a last notice at 10:00, a failure at
        /// 10:30 sends nothing and one at 11:00 sends and stamps 11:00. Each call saves a new
        /// session state for the link, even when nothing is sent.
        /// </summary>
        internal void HandleInvalidRefreshToken(OAuthResource oAuthResource, Guid primaryCredentialId, string resourceAudience, OAuthIdentity oAuthIdentity)
        {
            OAuthState oAuthState = new OAuthState(primaryCredentialId, oAuthResource.ResourceID, resourceAudience);
            string authUrl = GetAuthorizationRequest(oAuthResource, oAuthState);
            string subjectText = string.Format(Resources.Email_Subject_Invalid, oAuthResource.ResourceName);
            OAuthResourceType oAuthResourceType = _dataLayer.GetOAuthResourceType(oAuthResource.ResourceType);
            if (oAuthIdentity.RefreshTokenInvalidUtc.AddMinutes(oAuthResourceType.InvalidMessageDelayMinutes) <= DateTime.UtcNow)
            {
                // The timestamp is stored before the event is raised, so a failing handler still
                // counts as a sent notice.
                _dataLayer.SetRefreshTokenInvalidUtc(oAuthIdentity, DateTime.UtcNow);

                StringBuilder bodyText = new StringBuilder(oAuthResourceType.InvalidMessage);
                bodyText.AppendLine().AppendLine().AppendLine(Resources.Refresh_Token_Url).AppendLine(authUrl);

                OnAdminTokenRefreshEvent.Invoke(subjectText, bodyText.ToString());

            }
        }

        /// <summary>
        /// Stores a token under the lock. A user token is saved against the identity for its
        /// credential and resource. It is updated when a token already exists for that identity and
        /// audience, otherwise added; when no identity exists, the identity and token are created
        /// together. App-only tokens are keyed by resource and audience alone.
        /// </summary>
        internal void AddUpdateOAuthToken(OAuthToken oAuthToken, bool appOnly)
        {
            lock (_syncLock)
            {
                if (false == appOnly)
                {
                    OAuthIdentity ident = _dataLayer.GetOAuthIdentity(oAuthToken.PrimaryCredentialID, oAuthToken.ResourceID);
                    if (ident != null)
                    {
                        // The identity id is set before the existence check because that check and
                        // the following add or update are keyed on it.
                        oAuthToken.OAuthIdentityID = ident.ID;
                        if (_dataLayer.CheckOAuthTokenExists(oAuthToken.OAuthIdentityID, oAuthToken.ResourceAudience))
                        {
                            _dataLayer.UpdateOAuthToken(oAuthToken, appOnly);
                        }
                        else
                        {
                            // On the add branch a changed refresh token is also copied onto the
                            // identity, so later tokens for other audiences can refresh from it.
                            if (oAuthToken.RefreshTokenUpdated)
                            {
                                ident.RefreshToken = oAuthToken.RefreshToken;
                                ident.RefreshTokenUpdatedUtc = oAuthToken.RefreshTokenUpdatedUtc;
                                _dataLayer.UpdateOAuthIdentity(ident);
                            }

                            _dataLayer.AddOAuthToken(oAuthToken, appOnly);
                        }
                    }
                    else
                    {
                        _dataLayer.AddOAuthIdentityAndToken(oAuthToken);
                    }
                }
                else
                {
                    // Existence of an app-only token is checked by resource and audience, with no
                    // identity involved.
                    OAuthToken token = _dataLayer.GetOAuthAppOnlyToken(oAuthToken.ResourceID, oAuthToken.ResourceAudience);

                    if (token != null)
                    {
                        _dataLayer.UpdateOAuthToken(oAuthToken, appOnly);
                    }
                    else
                    {
                        _dataLayer.AddOAuthToken(oAuthToken, appOnly);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the resource's extension for a token and stamps it with the resource id and
        /// audience; user tokens also get the credential id. It expects the extension to be
        /// registered, which every caller in this class has checked first through the
        /// Extension...Token methods.
        /// </summary>
        internal OAuthToken IssueOAuthTokenFromExtension(Guid primaryCredentialId, OAuthResource oAuthResource, string resourceAudience, bool appOnly, string refreshToken)
        {
            OAuthToken oAuthToken = null;
            IOAuthExtension oAuthExtension = _securityManager.GetOAuthExtension(oAuthResource.Extension) as IOAuthExtension;
            if (appOnly)
            {
                oAuthToken = oAuthExtension.IssueAppOnlyToken(oAuthResource, resourceAudience);
            }
            else
            {
                oAuthToken = oAuthExtension.IssueUserToken(primaryCredentialId, oAuthResource, resourceAudience, refreshToken);
                if (oAuthToken != null)
                {
                    oAuthToken.PrimaryCredentialID = primaryCredentialId;
                }
            }

            if (oAuthToken != null)
            {
                oAuthToken.ResourceID = oAuthResource.ResourceID;
                oAuthToken.ResourceAudience = resourceAudience;
            }

            return oAuthToken;
        }

        #endregion token issuing

        #region oauth extension checks

        /// <summary>
        /// False for a blank name or when no IOAuthExtension is registered under it; otherwise the
        /// extension's own flag decides.
        /// </summary>
        internal bool ExtensionIssuesUserToken(string extension)
        {
            if (!string.IsNullOrEmpty(extension))
            {
                IOAuthExtension oAuthExtension = _securityManager.GetOAuthExtension(extension) as IOAuthExtension;
                if (oAuthExtension != null)
                {
                    return oAuthExtension.IssuesUserToken;
                }
            }
            return false;
        }

        /// <summary>
        /// Same lookup as ExtensionIssuesUserToken, but reads the app-only flag.
        /// </summary>
        internal bool ExtensionIssuesAppOnlyToken(string extension)
        {
            if (!string.IsNullOrEmpty(extension))
            {
                IOAuthExtension oAuthExtension = _securityManager.GetOAuthExtension(extension) as IOAuthExtension;
                if (oAuthExtension != null)
                {
                    return oAuthExtension.IssuesAppOnlyToken;
                }
            }
            return false;
        }

        #endregion oauth extension checks

        #region oauth specific

        /// <summary>
        /// A nonzero RefreshTokenExpiration on the resource type means tokens of that type are
        /// expected to come with refresh tokens. A blank type name throws before the lookup.
        /// </summary>
        internal bool ResourceTypeHasRefreshToken(string resourceType)
        {
            if (string.IsNullOrWhiteSpace(resourceType)) { throw new ArgumentNullException("oAuthResourceType"); }

            return _dataLayer.GetOAuthResourceType(resourceType).RefreshTokenExpiration != 0;
        }

        /// <summary>
        /// Exchanges an authorization code at the token endpoint. It returns true with a stamped
        /// token, or false with the provider's parsed error. A WebException whose body has no OAuth
        /// error is rethrown, and any other exception propagates.
        /// </summary>
        internal bool TryGetAuthorizationToken(OAuthResource oAuthResource, string authCode, OAuthState oAuthState, out OAuthToken oAuthToken, out OAuthError oAuthError)
        {
            oAuthToken = null;
            oAuthError = null;

            String postParam = GetTokenRequest(oAuthResource, authCode);

            IOAuthExtension oAuthExtension = null;
            if (!string.IsNullOrWhiteSpace(oAuthResource.Extension))
            {
                oAuthExtension = _securityManager.GetOAuthExtension(oAuthResource.Extension) as IOAuthExtension;
            }
            IOAuthExtension2 oAuthExtension2 = null;
            oAuthExtension2 = oAuthExtension as IOAuthExtension2;

            if (oAuthExtension != null)
            {
                try
                {
                    // Customization order is body, then endpoint, then request. For each step, a
                    // NotImplementedException from the extension keeps the default, and
                    // IOAuthExtension2's overloads are preferred when available.
                    postParam = oAuthExtension2 == null ? oAuthExtension.CustomizeTokenData(postParam, oAuthResource) : oAuthExtension2.CustomizeTokenData(postParam, oAuthResource);
                }
                catch (NotImplementedException) { }
            }
            // Encoded after customization, so the extension's changes are what gets sent.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(postParam);
            try
            {
                string endpoint = oAuthResource.TokenEndpoint;
                if (oAuthExtension != null)
                {
                    try
                    {
                        // Only IOAuthExtension2 can change the endpoint; a plain IOAuthExtension
                        // keeps the resource's TokenEndpoint.
                        endpoint = oAuthExtension2 == null ? endpoint : oAuthExtension2.CustomizeTokenEndpoint(endpoint, oAuthResource);
                    }
                    catch (NotImplementedException) { }
                }
                // An unparseable endpoint throws UriFormatException here, which the WebException
                // handler below doesn't catch.
                WebRequest webRequest = BuildOAuthWebRequest(new Uri(endpoint));

                if (oAuthExtension != null)
                {
                    try
                    {
                        webRequest = oAuthExtension2 == null ? oAuthExtension.CustomizeTokenWebRequest(webRequest, oAuthResource) : oAuthExtension2.CustomizeTokenWebRequest(webRequest, oAuthResource, oAuthState);
                    }
                    catch (NotImplementedException) { }
                }
                // The response is disposed once it has been deserialized.
                using (WebResponse response = GetResponseFromWebRequest(webRequest, data))
                {
                    if (oAuthExtension != null)
                    {
                        oAuthToken = oAuthExtension2 == null ? oAuthExtension.DeserializeTokenResponse(response) : oAuthExtension2.DeserializeTokenResponse(response, oAuthState);
                    }
                    else
                    {
                        oAuthToken = _dataLayer.GetOAuthTokenFromWebResponse(response);
                    }
                }
                // This timestamp is the base for the ExpiresIn checks in both issuing paths.
                oAuthToken.TokenUpdatedUtc = DateTime.UtcNow;
                if (!string.IsNullOrEmpty(oAuthToken.RefreshToken))
                {
                    oAuthToken.RefreshTokenUpdatedUtc = DateTime.UtcNow;
                    // RefreshTokenUpdated tells AddUpdateOAuthToken to copy the refresh token onto
                    // the identity when it adds the token.
                    oAuthToken.RefreshTokenUpdated = true;
                }

                // Applied after deserialization so that a configured expires_in overrides the
                // provider's value.
                ReplaceOAuthTokenValues(oAuthResource, ref oAuthToken);

                return true;
            }
            catch (WebException webEx)
            {
                oAuthError = HandleWebException(webEx);
                if (oAuthError == null)
                {
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Refreshes the token in place from the refresh endpoint. It returns true on success, or
        /// false with the provider's parsed error; other failures propagate as in
        /// TryGetAuthorizationToken. Only the refresh body and request can be customized here,
        /// using the plain IOAuthExtension methods.
        /// </summary>
        internal bool TryRefreshToken(OAuthResource oAuthResource, ref OAuthToken oAuthToken, out OAuthError oAuthError)
        {
            oAuthError = null;
            String postParam = GetRefreshRequest(oAuthResource, oAuthToken);

            IOAuthExtension oAuthExtension = null;
            if (!string.IsNullOrWhiteSpace(oAuthResource.Extension))
            {
                oAuthExtension = _securityManager.GetOAuthExtension(oAuthResource.Extension) as IOAuthExtension;
            }
            if (oAuthExtension != null)
            {
                try { postParam = oAuthExtension.CustomizeRefreshData(postParam, oAuthResource); }
                catch (NotImplementedException) { }
            }
            byte[] data = System.Text.Encoding.UTF8.GetBytes(postParam);
            try
            {
                // Falls back to the token endpoint when no refresh endpoint is configured.
                string refreshTokenEndpoint = string.IsNullOrWhiteSpace(oAuthResource.RefreshTokenEndpoint) ? oAuthResource.TokenEndpoint : oAuthResource.RefreshTokenEndpoint;

                Uri oAuthEndpoint = null;
                if (!Uri.TryCreate(refreshTokenEndpoint, UriKind.Absolute, out oAuthEndpoint))
                {
                    // This FormatException is not a WebException, so it leaves the method instead
                    // of becoming an OAuthError.
                    throw new FormatException(Resources.Refresh_Endpoint_Uri_Invalid);
                }

                WebRequest webRequest = BuildOAuthWebRequest(oAuthEndpoint);
                if (oAuthExtension != null)
                {
                    try { webRequest = oAuthExtension.CustomizeRefreshWebRequest(webRequest, oAuthResource); }
                    catch (NotImplementedException) { }
                }
                OAuthToken noAuthToken;
                using (WebResponse response = GetResponseFromWebRequest(webRequest, data))
                {
                    if (oAuthExtension != null)
                    {
                        noAuthToken = oAuthExtension.DeserializeTokenResponse(response);
                    }
                    else
                    {
                        noAuthToken = _dataLayer.GetOAuthTokenFromWebResponse(response);
                    }
                }
                // Only the access token and lifetime are taken from the response; identifiers,
                // audience and object id stay as stored.
                oAuthToken.AccessToken = noAuthToken.AccessToken;
                oAuthToken.ExpiresIn = noAuthToken.ExpiresIn;

                // Refresh token is only provided if it changed
                // replaces old refresh token
                if (!string.IsNullOrEmpty(noAuthToken.RefreshToken))
                {
                    // The refresh token is replaced only when the response has one and it differs
                    // by ordinal comparison. A response that repeats the same value, or omits it,
                    // leaves RefreshTokenUpdated unchanged.
                    if (string.IsNullOrWhiteSpace(oAuthToken.RefreshToken) || !oAuthToken.RefreshToken.Equals(noAuthToken.RefreshToken, StringComparison.Ordinal))
                    {
                        oAuthToken.RefreshToken = noAuthToken.RefreshToken;
                        oAuthToken.RefreshTokenUpdatedUtc = DateTime.UtcNow;
                        oAuthToken.RefreshTokenUpdated = true;
                    }
                }

                ReplaceOAuthTokenValues(oAuthResource, ref oAuthToken);

                // Stamped after the replacement values, matching what TryGetAuthorizationToken
                // does.
                oAuthToken.TokenUpdatedUtc = DateTime.UtcNow;

                return true;
            }
            catch (WebException webEx)
            {
                oAuthError = HandleWebException(webEx);
                if (oAuthError == null)
                {
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the resource's configured replacement values to a freshly received token. Only
        /// expires_in is acted on; other parameter names are read but ignored. Each entry is
        /// handled on its own: a value of "1800" sets ExpiresIn to 1800, while "abc" or a blank
        /// name or value is logged and skipped without stopping the other entries.
        /// </summary>
        internal void ReplaceOAuthTokenValues(OAuthResource oAuthResource, ref OAuthToken oAuthToken)
        {
            List<OAuthTokenReplacementValue> replacementValues = _dataLayer.GetOAuthTokenReplacementValues(oAuthResource.ResourceID);
            foreach (OAuthTokenReplacementValue oAuthTokenReplacementValue in replacementValues)
            {
                try
                {
                    if (string.IsNullOrEmpty(oAuthTokenReplacementValue.ParameterName)) { throw new ArgumentNullException("ParameterName"); }
                    if (string.IsNullOrEmpty(oAuthTokenReplacementValue.Value)) { throw new ArgumentNullException("Value"); }

                    if (oAuthTokenReplacementValue.ParameterName.Equals("expires_in", StringComparison.OrdinalIgnoreCase))
                    {
                        oAuthToken.ExpiresIn = Convert.ToInt32(oAuthTokenReplacementValue.Value);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogErrorMessage("SourceCode.Security.OAuth.Service.OAuthService.ReplaceOAuthTokenValues", ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds the refresh body from RefreshValues in the same way GetTokenRequest does, then
        /// appends the refresh token. Unlike the code in GetTokenRequest, the refresh token is
        /// written as stored, without URL encoding. With grant_type=refresh_token and token r1 the
        /// body is "grant_type=refresh_token&amp;refresh_token=r1".
        /// </summary>
        internal static String GetRefreshRequest(OAuthResource oAuthResource, OAuthToken oAuthToken)
        {
            StringBuilder postParam = new StringBuilder();
            bool isFirst = true;
            foreach (System.Collections.Generic.KeyValuePair<string, OAuthResourceValue> kp in oAuthResource.RefreshValues)
            {
                if (!string.IsNullOrEmpty(kp.Value.Value))
                {
                    string formatString;
                    if (isFirst)
                    {
                        formatString = "{0}={1}";
                        isFirst = false;
                    }
                    else
                    {
                        formatString = "&{0}={1}";
                    }
                    if (kp.Value.UrlEncode)
                    {
                        postParam.AppendFormat(formatString, kp.Value.Name, WebUtility.UrlEncode(kp.Value.Value));
                    }
                    else
                    {
                        postParam.AppendFormat(formatString, kp.Value.Name, kp.Value.Value);
                    }
                }
            }

            postParam.AppendFormat("&refresh_token={0}", oAuthToken.RefreshToken);


            return postParam.ToString();
        }

        /// <summary>
        /// Turns a failed HTTP call into an OAuthError when the response body is JSON with a
        /// non-empty error field, after logging the status, headers and code. It returns null in
        /// every other case, such as no response, a non-HTTP response or an unreadable or
        /// error-less body, and the callers then rethrow the original WebException.
        /// </summary>
        internal OAuthError HandleWebException(System.Net.WebException e)
        {
            OAuthError oAuthError = null;
            try
            {
                // Disposes the error response after its headers and body have been read.
                using (WebResponse response = e.Response)
                {
                    System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)response;
                    _logger.LogErrorMessage("SourceCode.Security.OAuth.Service.OAuthService.HandleWebException", string.Format(Resources.Http_Response, httpResponse.StatusDescription));

                    StringBuilder headers = new StringBuilder(Resources.Headers);
                    foreach (string header in response.Headers)
                    {
                        headers.AppendFormat("\n{0}: {1}", header, response.Headers[header]);
                    }
                    _logger.LogErrorMessage("SourceCode.Security.OAuth.Service.OAuthService.HandleWebException", headers.ToString());
                    _logger.LogErrorMessage("SourceCode.Security.OAuth.Service.OAuthService.HandleWebException", string.Format(Resources.Error_Code, httpResponse.StatusCode));
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            var result = sr.ReadToEnd();
                            oAuthError = OAuthError.ReadJsonToObject(result);
                            // A body without an error code is logged raw, and null is returned so
                            // the caller rethrows.
                            if (string.IsNullOrEmpty(oAuthError.Error))
                            {
                                _logger.LogErrorMessage("SourceCode.Security.OAuth.Service.OAuthService.HandleWebException", result);
                                oAuthError = null;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure while reading the error response ends up as null as well, so the
                // original WebException is rethrown.
                oAuthError = null;
            }

            return oAuthError;
        }

        #endregion oauth specific

        #endregion private api calls
    }
}
