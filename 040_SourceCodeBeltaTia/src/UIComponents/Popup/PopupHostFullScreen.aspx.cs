/*
 * Page class ContextPopupHost with an empty Page_Load and no other logic.
 */
using System;

namespace SourceCode.BeltaTia.UIComponents.Popup
{
    public class ContextPopupHost : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
