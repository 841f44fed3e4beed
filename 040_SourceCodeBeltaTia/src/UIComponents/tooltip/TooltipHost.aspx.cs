/*
 * Page class tooltipHost with an empty Page_Load and no other logic.
 */
using System;

namespace SourceCode.BeltaTia.uiComponents.tooltip
{
    public class tooltipHost : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
