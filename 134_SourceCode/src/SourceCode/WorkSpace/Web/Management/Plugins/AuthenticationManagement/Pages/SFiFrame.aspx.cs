/*
 * Page code-behind with an empty load handler; it adds no logic of its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.WorkSpace.Web.Management.Plugins.AuthenticationManagement.Pages
{
    public class SFiFrame : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
