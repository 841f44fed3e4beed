/*
 * Runtime page whose load handler does nothing; it exposes the text direction for the current
 * thread's UI culture.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Threading;

namespace SourceCode.Forms.Runtime
{
  public class Default : System.Web.UI.Page
  {
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    public string HtmlDirectionality()
    {
      // Gives "rtl" for right-to-left cultures and "ltr" for all others.
      if(Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
      {
        return "rtl";
      }
      else
      {
        return "ltr";
      }
    }

  }
}
