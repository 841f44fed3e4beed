/*
 * Picks the header text for the runtime filter page from the editFunction query value, "new" or
 * "edit". UpdateLiteralText writes that text into a Literal when it is raised.
 */
using System;
using System.Collections.Specialized;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Utilities;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Webfiles.content.html.RuntimeFilterOrder
{
    [ValidateAntiXSRFToken]
    public partial class RuntimeFilterOrder : System.Web.UI.Page
    {
        private string _headerText = String.Empty;

        protected void Page_Load(object sender, EventArgs e)
        {
            NameValueCollection qs = null;
            qs = Request.QueryString;

            if (qs != null && qs["editFunction"] != null) {

                // Any other editFunction value, or none at all, leaves the header empty.
                if (qs["editFunction"] == "new") {
                    _headerText = Resources.Filtering.RuntimeFilterHeaderAddNewFilter;
                } else if(qs["editFunction"] == "edit") {
                    _headerText = Resources.Filtering.RuntimeFilterHeaderEditFilter;
                }
            }
        }

        protected void UpdateLiteralText(object sender, EventArgs e) {

            // The sender must be a Literal; otherwise the as-cast yields null and setting Text
            // throws.
            Literal headerText = (sender as Literal);
            headerText.Text = _headerText;
        }
    }
}
