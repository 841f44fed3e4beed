/*
 * Page class rulesDesigner whose only member, Page_Load, is empty, so loading the page runs no
 * server-side logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.uiComponents.rulesDesigner
{
    public class rulesDesigner : System.Web.UI.Page
    {
        #region protected methods
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        #endregion

    }
}
