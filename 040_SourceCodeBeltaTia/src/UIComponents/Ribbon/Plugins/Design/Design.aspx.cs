/*
 * Page class Design for the ribbon whose only member, Page_Load, is empty, so loading runs no
 * server-side logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UIComponents.Ribbon.Plugins.Design
{
    public class Design : System.Web.UI.Page
    {

        #region protected methods
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        #endregion

    }
}
