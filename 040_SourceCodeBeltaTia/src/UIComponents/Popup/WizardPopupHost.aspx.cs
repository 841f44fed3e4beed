/*
 * Page class WizardPopupHost with an empty Page_Load and no other logic.
 */
using System;

namespace SourceCode.BeltaTia.UiComponents.Popup
{
    public class WizardPopupHost : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
