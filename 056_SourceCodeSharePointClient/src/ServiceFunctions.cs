/*
 * Configures a SOAP web-service proxy for one SharePoint site from the connection context. It sets
 * the endpoint URL and timeout. When a user name is given, it also sets credentials from that name
 * and the decrypted password, and for Office 365 it adds claims-based sign-in cookies. Otherwise
 * it falls back to the process's default credentials.
 */
using System;
using System.Net;
using SourceCode.SharePoint15.Client.Authentication;
using SourceCode.Web.Utilities;
using System.Web.Services.Protocols;

namespace SourceCode.SharePoint.Client
{
    class ServiceFunctions
    {
        #region Service Functions

        internal static void CreateWSClient(SoapHttpClientProtocol webProxyClient, Context context, string webService)
        {
            string requestUrl = UrlFunctions.GetFormattedUrl(context.SiteUrl, true) + webService;

            // An empty user name selects default credentials instead of explicit ones.
            if (!context.Username.Equals(string.Empty))
            {
                string decryptedPassword = K2SecureString.ToString(context.Password);

                if (context.Office365)
                {

                    MsOnlineClaimsHelper O365 = new MsOnlineClaimsHelper(context.Username, decryptedPassword, UrlFunctions.GetFormattedUrl(context.ClientContext.Site.Url, true));

                    // For Office 365 the sign-in cookies are kept alongside the network credential
                    // set below.
                    webProxyClient.CookieContainer = O365.CookieContainer;
                }

                webProxyClient.Credentials = new NetworkCredential(context.Username, decryptedPassword);
            }
            else
            {
                webProxyClient.UseDefaultCredentials = true;
            }

            webProxyClient.Url = requestUrl;
            webProxyClient.Timeout = context.ServiceTimeOut;
        }
        #endregion
    }
}
