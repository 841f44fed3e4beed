/*
 * Hosts the runtime form in an iframe, forwarding this page's query string to Form.aspx and giving
 * the markup the text direction of the current UI culture.
 */
using System;
using System.Threading;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web;

namespace SourceCode.Forms.Runtime
{
    [GenerateNewAntiXSRFToken]
    public partial class MOSSForm : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString.Count > 0)
            {
                // Without query values the iframe keeps the src from its markup; with them, the
                // first pair is joined with "?" and later ones with "&".
                string url = "Form.aspx";
                int i = 0;
                string concanator = "?";
                foreach (string qry in Request.QueryString)
                {
                    if (i > 0) { concanator = "&"; }
                    // Keys and values are URL-encoded one by one, e.g. a=1 and b="x y" give
                    // "Form.aspx?a=1&b=x+y".
                    url = url + concanator + HttpUtility.UrlEncode(qry) + "=" + HttpUtility.UrlEncode(Request.QueryString[qry]);
                    i++;
                }
                // The finished URL is also HTML-attribute-encoded because it is written into the
                // iframe's src attribute.
                iframeRuntimeForm.Attributes["src"] = HttpUtility.HtmlAttributeEncode(url);
            }
        }

        /// <summary>
        /// Returns "rtl" for right-to-left UI cultures and "ltr" otherwise.
        /// </summary>
        public string HtmlDirectionality()
        {
            // please use this method instead of hard coded ltr/rtl
            return Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? "rtl" : "ltr";
        }
    }
}
