/*
 * Page class recipientPanel with an empty Page_Load and no other logic.
 */
using System;

namespace SourceCode.BeltaTia.uiComponents.recipientPanel
{
    public class recipientPanel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
