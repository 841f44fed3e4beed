/*
 * Runtime page carrying the ValidateAntiXSRFToken attribute; on load it hands the current HTTP
 * context to a new Files instance.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Runtime
{
  [ValidateAntiXSRFToken]
  public class File : SourceCode.Forms.AppFramework.BasePage
  {
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.HtmlControls.HtmlInputHidden FileLoadHidden;

    protected void Page_Load(object sender, EventArgs e)
    {
      Files q = new Files();
      // The static current context is passed instead of the page's own, and a new Files object is
      // made on each load.
      q.ProcessRequest(System.Web.HttpContext.Current);
    }
  }
}
