/*
 * Page class Ribbon whose only member, Page_Load, is empty, so loading the page runs no
 * server-side logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UIComponents.Ribbon
{
    public class Ribbon : System.Web.UI.Page
    {

        #region protected methods

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        #endregion
    }
}
