/*
 * Page class Options for the file menu; its Page_Load is empty, so loading runs no server code.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.uiComponents.ribbon.plugins.file.fileMenuItems
{
    public class Options : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
