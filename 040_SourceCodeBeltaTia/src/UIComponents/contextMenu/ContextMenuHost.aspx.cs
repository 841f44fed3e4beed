/*
 * Page class contextMenuHost whose only member, Page_Load, is empty, so loading runs no
 * server-side logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia.uiComponents.contextMenu
{
    public class contextMenuHost : System.Web.UI.Page
    {
        #region page events
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
