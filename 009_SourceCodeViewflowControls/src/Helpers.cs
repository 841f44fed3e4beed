using System;
using System.ServiceModel;
using System.Windows.Browser;

namespace SourceCode.Viewflow.Controls
{
    class Helpers
    {
        /// <summary>
        /// This makes sure that requests going to a service will run on the same port as the one our document page was loaded from.
        /// </summary>
        /// <param name="location">URL to the web service</param>
        /// <returns>URL on the same port that the main page was served from</returns>
        internal static string FormatUrl(string location)
        {
            // The port counts as explicit only if ":port" appears literally in the text, so
            // default ports are left out when comparing origins.
            Uri serviceUri = new Uri(location);
            // Appending "" forces window.location to be turned into its string URL.
            string hostPage = (String)HtmlPage.Window.Eval("window.location + \"\"");
            Uri hostPageUrl = new Uri(hostPage);
            string hostedDomain = string.Empty;
            if (location.Contains(":" + serviceUri.Port))
                hostedDomain = serviceUri.Scheme + "://" + serviceUri.Host + ":" + serviceUri.Port;
            else
                hostedDomain = serviceUri.Scheme + "://" + serviceUri.Host;
            string hostingDomain = string.Empty;
            if (hostPage.Contains(":" + hostPageUrl.Port))
                hostingDomain = hostPageUrl.Scheme + "://" + hostPageUrl.Host + ":" + hostPageUrl.Port;
            else
                hostingDomain = hostPageUrl.Scheme + "://" + hostPageUrl.Host;
            if (hostedDomain != hostingDomain)
                location = hostingDomain + location.Substring(hostedDomain.Length);
            return location;
        }


    }
}
