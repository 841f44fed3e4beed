/*
 * Page that hosts the runtime form in an iframe. On load it copies the incoming query string onto
 * Form.aspx and points the iframe at the result. It also exposes the page's text direction to its
 * markup.
 */
using System;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Runtime
{
	[GenerateNewAntiXSRFToken]
	public class MOSSForm : System.Web.UI.Page
	{
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.HtmlControls.HtmlIframe iframeRuntimeForm;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString.Count > 0)
            {
                string varUpdatedURL = "Form.aspx";
                int tempCount = 0;
                string calcUrl = "?";

                // Each key and value is URL-encoded again, with '?' before the first pair and '&'
                // before later ones. For example, ?a=1&b=x y becomes Form.aspx?a=1&b=x+y. With no
                // query string the iframe keeps the src given in its markup.
                foreach (string key in this.Request.QueryString)
                {
                    if (tempCount > 0)
                    {
                        calcUrl = "&";
                    }

                    varUpdatedURL = varUpdatedURL + calcUrl + System.Web.HttpUtility.UrlEncode(key) + "=" + System.Web.HttpUtility.UrlEncode(this.Request.QueryString[key]);
                    tempCount++;
                }

                this.iframeRuntimeForm.Attributes["src"] = System.Web.HttpUtility.HtmlAttributeEncode(varUpdatedURL);
            }
        }

        public string HtmlDirectionality()
        {
            return HelperUtilities.GetHtmlDirectionality();
        }
	}
}
