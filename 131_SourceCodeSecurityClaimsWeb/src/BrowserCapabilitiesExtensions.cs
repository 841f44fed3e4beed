using System;
using System.Web;

namespace SourceCode.Security.Claims.Web
{
    internal static class BrowserCapabilitiesExtensions
    {
        /// <summary>
        /// Whether the browser keeps cookies set inside a frame of another site; Safari blocks
        /// such third-party cookies, so its sign-in goes through a full-page redirect.
        /// </summary>
        internal static bool IsIFrameCookieFriendly(this HttpBrowserCapabilities browser)
        {
            return browser == null || !String.Equals(browser.Browser, "Safari", StringComparison.OrdinalIgnoreCase);
        }
    }
}
