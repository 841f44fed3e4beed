/*
 * Page class EmptyState with an empty Page_Load and no other logic.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.Popup.States
{
    public class EmptyState : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
