using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.OAuth;
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Returns the OAuthToken based on the FQN name.
        /// </summary>
        /// <param name="k2FQN">Fully Qualified CALRELIO name</param>
        /// <returns>OAuthToken</returns>
        private OAuthToken GetOAuthTokenByFQN(string k2FQN, string resourceName, string resourceAudience = "", bool forceRefreshToken = false)
        {
            // If the username is the default k2 admin, then use default service session to get the token
            if (string.Equals(k2FQN, this.GetAdministratorFQN()))
            {
                // The administrator name is compared with ordinal, case-sensitive equality, so a
                // name that differs only in case uses the current session instead.
                return GetOAuthTokenBySession(this._serverMarshalling.GetSecurityManagerContext().GetDefaultServerSession(), resourceName, resourceAudience, forceRefreshToken);
            }
            else
            {
                // For other cases, use session cookie to get the OAuth Token.
                return GetOAuthTokenBySession(this._serverMarshalling.GetSessionManagerContext().CurrentSessionCookie, resourceName, resourceAudience, forceRefreshToken);
            }
        }

        /// <summary>
        /// Returns the OAuthToken based on the session cookie.
        /// </summary>
        /// <param name="sessionCookie">Current session cookie from CALRELIO Server</param>
        /// <param name="resourceName">The name of the resource in the OAuth resource. e.g. "ex.sharepoint.com"</param>
        /// <param name="resourceAudience">The audience of the resource in the OAuth resource. e.g. "https://ex.sharepoint.com"</param>
        /// <param name="forceRefreshToken">Forces a token refresh even if the existing token has not expired</param>
        /// <returns>OAuthToken</returns>
        internal OAuthToken GetOAuthTokenBySession(string sessionCookie, string resourceName, string resourceAudience = "", bool forceRefreshToken = false)
        {
            // The service is looked up by name; if it is not found, the cast yields null and the
            // next line throws.
            IOAuthService oauthService = this._serviceMarshalling.GetHostedService("SourceCode.Security.OAuth.Service.OAuthService") as IOAuthService;
            // The resource name is resolved to its id, then the call goes on to the same service
            // call the Guid overload makes.
            Guid resourceID = oauthService.GetOAuthResourceID(resourceName);

            return oauthService.GetOAuthTokenBySession(sessionCookie, resourceID, resourceAudience, forceRefreshToken);
        }

        /// <summary>
        /// Returns the OAuthToken based on the session cookie.
        /// </summary>
        /// <param name="sessionCookie">Current session cookie from CALRELIO Server</param>
        /// <param name="resourceID">The ID of the resource in the OAuth resource</param>
        /// <param name="resourceAudience">The audience of the resource in the OAuth resource. e.g. "https://www.contoso.com"</param>
        /// <param name="forceRefreshToken">Forces a token refresh even if the existing token has not expired</param>
        /// <returns>OAuthToken</returns>
        internal OAuthToken GetOAuthTokenBySession(string sessionCookie, Guid resourceID, string resourceAudience, bool forceRefreshToken) => (_serviceMarshalling.GetHostedService("SourceCode.Security.OAuth.Service.OAuthService") as IOAuthService).GetOAuthTokenBySession(sessionCookie, resourceID, resourceAudience, forceRefreshToken);
    }
}
