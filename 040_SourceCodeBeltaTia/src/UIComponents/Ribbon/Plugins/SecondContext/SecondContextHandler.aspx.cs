/*
 * Page class secondcontext for the ribbon; its Page_Load is empty, so loading runs no server code.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UIComponents.Ribbon.Plugins.SecondContext
{
    public class secondcontext : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
