/*
 * Page class HierarchyDialog with an empty Page_Load and no other logic.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.Popup.HierarchyDialog
{
    public class HierarchyDialog : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
