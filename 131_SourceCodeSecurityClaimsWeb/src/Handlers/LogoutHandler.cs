/*
 * Ends a session. Authenticated users are redirected to the sign-out URL that ConfiguredClaims
 * builds, and everyone else goes to the application root, which ResolveUrl expands from a virtual
 * path.
 */
using System;
using System.Web;

namespace SourceCode.Security.Claims.Web.Handlers
{
    internal class LogoutHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            if (HttpContext.Current.User != null && HttpContext.Current.User.Identity != null && HttpContext.Current.User.Identity.IsAuthenticated)
            {
                // Passing true ends the response, so nothing after this runs for a signed-in user.
                HttpContext.Current.Response.Redirect(ConfiguredClaims.GetSignOutMessage(null, false), true);
            }
            else
                HttpContext.Current.Response.Redirect(ResolveUrl("~/"));
        }

        public static string ResolveUrl(string relativeUrl)
        {
            if (relativeUrl == null)
                throw new ArgumentNullException("relativeUrl");

            // Absolute URLs that contain a scheme separator are returned untouched.
            if (relativeUrl.IndexOf("://") != -1)
                return relativeUrl;

            // Example: ApplicationPath "/app" with "~/home" gives "/app/home". At the site root
            // "/", the joined "//home" is collapsed to "/home".
            if (relativeUrl.StartsWith("~"))
            {
                string sUrl = "";
                if (HttpContext.Current != null)
#pragma warning disable S5876
                    sUrl = (HttpContext.Current.Request.ApplicationPath + relativeUrl.Substring(1)).Replace("//", "/");
#pragma warning restore S5876
                else
                    throw new ArgumentException("Invalid URL: Relative URL not allowed.");

                return sUrl;
            }

            return relativeUrl;
        }

        #endregion
    }
}
