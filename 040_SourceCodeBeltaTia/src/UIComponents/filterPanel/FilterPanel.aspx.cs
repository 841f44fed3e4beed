/*
 * Page class filterPanel with an empty Page_Load and no other logic.
 */
using System;

namespace SourceCode.BeltaTia.uiComponents.filterPanel
{
    public class filterPanel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
