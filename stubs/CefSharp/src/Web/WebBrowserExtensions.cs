// Stand-in for CefSharp's browser helpers: loading HTML and calling a script function.
using System.Text;
using System.Text.Json;
using CefSharp.OffScreen;

namespace CefSharp.Web
{
    public static class WebBrowserExtensions
    {
        /// <summary>
        /// Loads the HTML as the document of the URL; oneTimeUse serves it to the first request alone.
        /// </summary>
        public static bool LoadHtml(this ChromiumWebBrowser browser, string html, string url, Encoding encoding, bool oneTimeUse = false)
        {
            browser.LoadHtml(html, url, oneTimeUse);
            return true;
        }

        /// <summary>
        /// Calls the function, given by name or as an expression, with the arguments as JSON.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this ChromiumWebBrowser browser, string methodName, params object[] args)
        {
            return browser.EvaluateScriptAsync(methodName + "(" + string.Join(", ", args.Select(a => JsonSerializer.Serialize(a))) + ")");
        }
    }
}
