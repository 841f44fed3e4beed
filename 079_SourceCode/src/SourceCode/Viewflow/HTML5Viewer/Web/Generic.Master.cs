/*
 * Master page that adds an X-UA-Compatible meta tag to MetaPlaceHolder on every load. It requests
 * IE 11 mode for URLs containing "_trust/login.aspx" and IE 9 mode for all others.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public partial class Generic : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            HtmlMeta meta = new HtmlMeta();
            meta.HttpEquiv = "X-UA-Compatible";
            if(this.Page.Request.Url.OriginalString.ToLowerInvariant().Contains("_trust/login.aspx"))
                meta.Content = "IE=11";
            else
                meta.Content = "IE=9";
            MetaPlaceHolder.Controls.Add(meta);
        }
    }
}
