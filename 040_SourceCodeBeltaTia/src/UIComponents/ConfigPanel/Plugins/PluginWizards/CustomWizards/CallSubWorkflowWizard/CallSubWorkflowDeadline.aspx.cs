/*
 * Page class for the sub-workflow deadline page whose only member, Page2_Load, is empty and runs
 * only if it is explicitly attached to the Load event, because AutoEventWireup binds only
 * Page_Load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.CustomWizards.CallSubWorkflowWizard
{
    public class callSubWorkflowDeadline : System.Web.UI.Page
    {

        #region protected methods
        protected void Page2_Load(object sender, EventArgs e)
        {

        }
        #endregion

    }
}
