/*
 * Page class TaskDetail whose only member is an empty handler named TaskDetail_Load, which
 * AutoEventWireup does not bind to Load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.TaskStep
{
    public class TaskDetail : System.Web.UI.Page
    {

        #region protected methods

        protected void TaskDetail_Load(object sender, EventArgs e)
        {

        }
        #endregion


    }
}
