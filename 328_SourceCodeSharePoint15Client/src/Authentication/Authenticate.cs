using System;
using System.Linq;
using System.Security;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Shared;
using System.Net;
using SourceCode.Web.Utilities;
using SourceCode.SharePoint15.Client.Properties;

namespace SourceCode.SharePoint15.Client.Authentication
{
    /// <summary>
    /// Contains all the authentication functions.
    /// </summary>
    public class Authenticate
    {
        /// <summary>
        /// Gets the SharePoint authenticated context based on the provided URL.
        /// </summary>
        /// <param name="siteUrl">Site URL, e.g http://servername/siteName/</param>
        /// <returns>ClientContext.</returns>
        /// <exception cref="ArgumentException">siteUrl.</exception>
        public ClientContext GetAuthenticatedContext(string siteUrl)
        {
            // No credentials are set on this context.
            return getBasicContext(siteUrl);
        }

        /// <summary>
        /// Gets the SharePoint authenticated context based on the provided credentials.
        /// </summary>
        /// <param name="siteUrl">Site URL, e.g http://servername/siteName/</param>
        /// <param name="username">SharePoint User's Domain + Username.</param>
        /// <param name="password">SharePoint User's Password.</param>
        /// <param name="office365">Work with SharePoint Online service from Office 365.</param>
        /// <returns>ClientContext.</returns>
        /// <exception cref="ArgumentException">siteUrl.</exception>
        public ClientContext GetAuthenticatedContext(string siteUrl, string username, SecureString password, bool office365)
        {
            // Hosted sites use claims sign-in, and the username is passed whole without being
            // split into domain and name.
            if (office365)
            {
                Office365ClaimClientContext o365Ctx = new Office365ClaimClientContext();
                return o365Ctx.GetOffice365ClaimContext(siteUrl, username, password);
            }

            return getBasicContext(siteUrl, username, password);
        }
        /// <summary>
        /// Gets the SharePoint authenticated context based on an OAuth access token.
        /// </summary>
        /// <param name="siteUrl">Site URL, e.g http://servername/siteName/</param>
        /// <param name="accessToken">The OAuth access token</param>
        /// <returns>ClientContext.</returns>
        /// <exception cref="ArgumentException">siteUrl.</exception>
        public ClientContext GetAuthenticatedContext(string siteUrl, string accessToken)
        {
            // The access token is passed on unchanged for the server to check.
            OAuthClientContext oAuthClientContext = new OAuthClientContext();
            return oAuthClientContext.GetOAuthClientContext(siteUrl, accessToken);
        }

        /// <summary>
        /// Gets the basic context.
        /// </summary>
        /// <param name="siteUrl">Site URL, e.g http://servername/siteName/</param>
        /// <returns>ClientContext.</returns>
        private ClientContext getBasicContext(string siteUrl)
        {
            var ctx = new ErrorTrackingClientContext(siteUrl);
            // Every request made through this context carries the forms-authentication header.
            ctx.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(ctx_ExecutingWebRequest);
            return ctx;
        }

        /// <summary>
        /// Gets the basic context.
        /// </summary>
        /// <param name="siteUrl">Site URL, e.g http://servername/siteName/</param>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        /// <returns>ClientContext.</returns>
        private ClientContext getBasicContext(string siteUrl, string username, SecureString password)
        {
            // "DOMAIN\name" is split at the backslash: part 0 is the domain and part 1 the user
            // name. Text after a second backslash is not used.
            if (username.Contains(@"\"))
            {
                string[] splitPhrase = username.Split(new char[] { '\\' });
                string domain = splitPhrase.GetValue(0).ToString();
                username = splitPhrase.GetValue(1).ToString();
                return getBasicContext(siteUrl, username, password, domain);
            }
            else
            {

                // With no backslash, the credential is created without a domain.
                ErrorTrackingClientContext ctx = new ErrorTrackingClientContext(siteUrl)
                {
                    Credentials = new NetworkCredential(username, K2SecureString.ToString(password))
                };
                ctx.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(ctx_ExecutingWebRequest);
                return ctx;
            }
        }

        /// <summary>
        /// Gets the basic context.
        /// </summary>
        /// <param name="siteUrl">Site URL, e.g http://servername/siteName/</param>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        /// <param name="domain">Domain.</param>
        /// <returns>ClientContext.</returns>
        private ClientContext getBasicContext(string siteUrl, string username, SecureString password, string domain)
        {
            ErrorTrackingClientContext ctx = new ErrorTrackingClientContext(siteUrl)
            {
                Credentials = new NetworkCredential(username, K2SecureString.ToString(password), domain)
            };
            ctx.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(ctx_ExecutingWebRequest);
            return ctx;
        }

        /// <summary>
        /// Marks the request as not accepting forms based authentication.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">WebRequestEventArgs.</param>
        /// <exception cref="Exception">The header could not be set.</exception>
        private void ctx_ExecutingWebRequest(object sender, WebRequestEventArgs e)
        {
            try
            {
                // The value "f" tells the server that the client does not accept forms-based
                // sign-in. A site that offers both forms and Windows sign-in then answers with
                // Windows authentication instead of a forms login page.
                e.WebRequestExecutor.RequestHeaders.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
            }
            catch (Exception ex)
            {
                // The original error is kept as the inner exception.
                throw new Exception(Properties.Resources.error_SettingAuthHeader, ex);
            }
        }

        public static bool IsValidOnlineCredentials(string username, string password, string siteUrl)
        {
            // The credentials are checked against the site root. Resolving "/" against a URL whose
            // path is /sites/team/ keeps only the scheme and host, followed by "/".
            return new MsOnlineClaimsHelper(username, password, new Uri(new Uri(siteUrl), "/").ToString()).IsValidCredentials;
        }
    }
}
