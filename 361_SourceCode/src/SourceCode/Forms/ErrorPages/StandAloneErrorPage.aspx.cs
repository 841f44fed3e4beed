/*
 * Builds a mailto link so the user can report the failure. The view name stored in
 * HttpContext.Items, if any, is HTML-encoded and formatted into localized subject and body
 * templates. Those are URL-escaped and then attribute-encoded into NotifyButton's href.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms.ErrorPages
{
    public class StandAloneErrorPage : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlAnchor NotifyButton;
        protected void Page_Load(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;
            // A missing view name becomes an empty string, so the templates are still formatted.
            string viewName = context.Items["viewName"] == null ? "" : LimitXSSRisk(context.Items["viewName"].ToString());
            string subject = string.Format(GetGlobalResourceObject("Default", "StandAloneMailSubject").ToString(), viewName);
            string body = string.Format(GetGlobalResourceObject("Default", "StandAloneMailBody").ToString(), viewName);

            NotifyButton.HRef = HttpUtility.HtmlAttributeEncode(string.Format("mailto:?subject={0}&body={1}",
                Uri.EscapeDataString(subject),
                Uri.EscapeDataString(body)));
        }

        /// <summary>
        /// Null or empty input comes back unchanged; anything else is HTML-encoded, e.g.
        /// "&lt;b&gt;" becomes "&amp;lt;b&amp;gt;".
        /// </summary>
        internal static string LimitXSSRisk(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return System.Web.HttpUtility.HtmlEncode(value);
        }
    }
}
