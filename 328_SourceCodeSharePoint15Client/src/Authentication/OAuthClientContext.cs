namespace SourceCode.SharePoint15.Client.Authentication
{
    #region Sourcecode.SharePoint15.Client.Authentication.OAuthClientContext

    #region Using Directives

    using Microsoft.SharePoint.Client;
    using SourceCode.Logging;

    #endregion

    /// <summary>
    /// This is the sharepoint online authentication and context class.
    /// </summary>
    public class OAuthClientContext
    {
        /// <summary>
        /// Provides an app only client context for use with SharePoint online.
        /// </summary>
        /// <param name="siteUrl">The Sharepoint Online Site URL</param>
        /// <param name="accessToken">The OAuth Access Token provided by Microsoft Azure</param>
        /// <returns>A Sharepoint Client Context</returns>
        public ClientContext GetOAuthClientContext(string siteUrl, string accessToken)
        {
            // Anonymous mode keeps CSOM from attaching its own credentials. With form digest
            // handling off, no digest request is sent, and the bearer header alone authenticates
            // each call.
            var siteCtx = new ErrorTrackingClientContext(siteUrl)
            {
                AuthenticationMode = ClientAuthenticationMode.Anonymous,
                FormDigestHandlingEnabled = false
            };

            // The token is captured once, when the context is built. Every later request reuses
            // it, so a refreshed token needs a new context.
            siteCtx.ExecutingWebRequest +=
                (oSender, webRequestEventArgs) =>
                {
                    // Add the OAuth token as an authorisation header.
                    webRequestEventArgs.WebRequestExecutor.RequestHeaders[
                        "Authorization"] = "Bearer " + accessToken;
                };

            return siteCtx;
        }
    }
    #endregion
}
