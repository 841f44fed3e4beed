/*
 * Rewrites an absolute URL so its scheme, host and port are those of the HTML page hosting the
 * plug-in, keeping the rest of the URL unchanged.
 */
using System;
using System.Linq;
using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer
{
    internal class Helpers
    {
        internal static string FormatUrl(string location)
        {
            Uri uri = new Uri(location, UriKind.Absolute);
            string htmlPageLocation = (string)HtmlPage.Window.Eval("window.location + \"\"");
            Uri htmlPageUri = new Uri(htmlPageLocation, UriKind.Absolute);

            string silverlightHost = string.Empty;
            if (location.Contains(":" + uri.Port))
            {
                silverlightHost = uri.Scheme + "://" + uri.Host + ":" + uri.Port;
            }
            else
            {
                silverlightHost = uri.Scheme + "://" + uri.Host;
            }

            string htmlPageHost = string.Empty;
            if (htmlPageLocation.Contains(":" + htmlPageUri.Port))
            {
                htmlPageHost = htmlPageUri.Scheme + "://" + htmlPageUri.Host + ":" + htmlPageUri.Port;
            }
            else
            {
                htmlPageHost = htmlPageUri.Scheme + "://" + htmlPageUri.Host;
            }
            if (silverlightHost != htmlPageHost)
            {
                location = htmlPageHost + location.Substring(silverlightHost.Length);
            }
            return location;
        }
    }
}
