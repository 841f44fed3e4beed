namespace SourceCode.SharePoint15.Client.Authentication
{
    #region Sourcecode.SharePoint15ClientAuthenticationOffice365ClaimClientContext

    #region Using Directives

    using Microsoft.SharePoint.Client;
    using System;
    using System.Security;

    #endregion

    /// <summary>
    /// This class represents the Client Context for a o365 claim user based on the MSOnlineClaimsHelper.
    /// </summary>
    /// <remarks>
    /// You need to disable the RequestFormDigestHandling when using this. Also make sure you don't dispose of this because it's used for every
    /// request.
    /// </remarks>
    public class Office365ClaimClientContext
    {
        /// <summary>
        /// This will provide clientContext object specific to provided Office 365 user credentials
        /// </summary>
        /// <param name="siteUrl">Office 365 site url</param>
        /// <param name="username">Office 365 username</param>
        /// <param name="password">Office 365 password</param>
        /// <returns>SharePoint Client Context</returns>
        public ClientContext GetOffice365ClaimContext(string siteUrl, string username, SecureString password)
        {
            // This is created before the try block so the catch can dispose it if sign-in fails.
            ClientContext context = new ErrorTrackingClientContext(siteUrl);
            try
            {
                // The helper gets the root of the host rather than the site itself. For example, a
                // site under /sites/a resolves to the same host with path "/".
                MsOnlineClaimsHelper msOnlineClaimsHelper = new MsOnlineClaimsHelper(username, SourceCode.Web.Utilities.K2SecureString.ToString(password), new System.Uri(new System.Uri(siteUrl), "/").ToString());

                // Cookies are obtained once, here. Every request made through this context reuses
                // this same container.
                var authCookieValue = msOnlineClaimsHelper.CookieContainer;

                context.ExecutingWebRequest +=
                    (sender, e) =>
                    {
                        e.WebRequestExecutor.WebRequest.CookieContainer = authCookieValue;
                        // Every request carries this fixed browser user agent together with the
                        // claims cookies.
                        e.WebRequestExecutor.WebRequest.UserAgent =
                            "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";
                    };
            }
            catch
            {
                // The context is disposed only on failure, and the original exception is rethrown.
                // On success the caller owns the context and keeps it for later requests.
                context?.Dispose();
                throw;
            }

            return context;
        }
    }
}

#endregion
