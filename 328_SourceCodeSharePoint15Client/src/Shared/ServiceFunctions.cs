using System.Net;
using System.Web.Services.Protocols;
using SourceCode.SharePoint15.Client.Authentication;
using SourceCode.Web.Utilities;

namespace SourceCode.SharePoint15.Client.Shared
{
    /// <summary>
    /// Points a SharePoint web service proxy at a service of the context's site.
    /// </summary>
    public static class ServiceFunctions
    {
        /// <summary>
        /// Sets the proxy's URL (the site URL with webService appended), time-out and sign-in: the
        /// current login without a username, otherwise the username and password, with the online
        /// sign-in cookies for Office 365.
        /// </summary>
        public static void CreateWsClient(SoapHttpClientProtocol webProxyClient, Context context, string webService)
        {
            if (string.IsNullOrEmpty(context.Username))
            {
                webProxyClient.UseDefaultCredentials = true;
            }
            else
            {
                string password = K2SecureString.ToString(context.Password);
                if (context.Office365)
                {
                    webProxyClient.CookieContainer = new MsOnlineClaimsHelper(context.Username, password, UrlFunctions.GetFormattedUrl(context.SiteUrl, true)).CookieContainer;
                }

                webProxyClient.Credentials = new NetworkCredential(context.Username, password);
            }

            webProxyClient.Url = UrlFunctions.GetFormattedUrl(context.SiteUrl, true) + webService;
            webProxyClient.Timeout = context.ServiceTimeOut;
        }
    }
}
