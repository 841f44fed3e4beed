/*
 * Serves a page telling the user that their browser or device is not supported, with its texts
 * taken from the page's local resources. Page_Load decides from the query string whether the
 * request is mobile. The public methods then read that flag and the current UI culture to return
 * the message, the help-link markup and the text direction.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms
{
    public class BlockedBrowser : System.Web.UI.Page
    {
        /// <summary>
        /// False until Page_Load sets it, so SetContentText returns the browser text if it is
        /// called earlier.
        /// </summary>
        private bool _ismobile;

        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Mobile only when the "mobile" parameter is "true" in any letter case or exactly "1";
            // "yes", "0" or a missing parameter leave it false.
            _ismobile = !string.IsNullOrEmpty(Request.QueryString["mobile"]) && (Request.QueryString["mobile"].ToLower() == "true" || Request.QueryString["mobile"] == "1");
            if (_ismobile)
            {
                form1.Attributes.Add("class", "mobile");
            }
        }

        /// <summary>
        /// Each resource key must exist: a missing one gives null, and ToString then throws
        /// NullReferenceException.
        /// </summary>
        public String SetContentText()
        {
            if (!_ismobile)
                return GetLocalResourceObject("BrowserNotSupportedText").ToString();
            else
                return GetLocalResourceObject("DeviceNotSupportedText").ToString();
        }

        public String GetHelpText()
        {
            String anchor = string.Format("<a class=\"blockedbrowser-help-anchor\" href=\"https://help.vendor.example/en-US/platform/ProductSupport/ProductCompatibilityMatrix.htm#:~:text=Unsupported%20versions-,Browser%20Compatibility,-This%20section%20lists\"  target =\"_blank\">{0}</a>",
                                             GetLocalResourceObject("HelpLinkAnchorText").ToString());

            // HelpLinkText is a composite format string whose {0} receives the anchor, so any
            // other braces in it must be doubled or Format throws FormatException.
            return string.Format(GetLocalResourceObject("HelpLinkText").ToString(), anchor);
        }

        /// <summary>
        /// Returns a help text to the user containing a link to the compatability matrix for webpart and server control rendering
        /// </summary>
        /// <returns>Formatted help text</returns>
        public String GetWebpartHelpText()
        {
            String anchor = string.Format("<a class=\"blockedbrowser-help-anchor\" href=\"https://help.vendor.example/en-US/platform/ProductSupport/ProductCompatibilityMatrix.htm#:~:text=Unsupported%20versions-,Browser%20Compatibility,-This%20section%20lists\"  target=\"_blank\">{0}</a>",
                                             GetLocalResourceObject("HelpLinkWebpartAnchorText").ToString());

            // HelpLinkWebpartText likewise needs {0} for the anchor.
            return string.Format(GetLocalResourceObject("HelpLinkWebpartText").ToString(), anchor);
        }

        /// <summary>
        /// Returns directionality information of culture
        /// </summary>
        /// <returns>Directionality in string format</returns>
        public string HtmlDirectionality()
        {
            // Follows the thread's UI culture, the same culture the local resources above are
            // looked up in.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
                return "rtl";
            else
                return "ltr";
        }
    }
}
