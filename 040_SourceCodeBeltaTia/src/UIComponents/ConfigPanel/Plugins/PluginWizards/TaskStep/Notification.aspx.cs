/*
 * Page class Notification whose only member is an empty handler named Notification_Load, which
 * AutoEventWireup does not bind to Load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.PluginWizards.TaskStep
{
    public class Notification : System.Web.UI.Page
    {

        #region protected methods

        protected void Notification_Load(object sender, EventArgs e)
        {

        }

        #endregion
    }
}
