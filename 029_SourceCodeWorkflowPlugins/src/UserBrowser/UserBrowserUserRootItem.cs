/*
 * Builds the "Users" category node. On expansion it asks the host server's SmartObjects service
 * for the labels smart object and runs its labels list method. It adds one user label child per
 * result row, named from the row's "Name" return property. The service client is created for each
 * load and disposed in finally, whether the load succeeds or fails. The menu offers Refresh and
 * Search.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.HostedServers;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    public class UserBrowserUserRootItem : ObjectBrowserItem
    {
        private ObjectBrowserVerb _mnuSearch;
        private ObjectBrowserVerb _mnuRefresh;

        public UserBrowserUserRootItem(ObjectBrowserPlugin plugin)
            : base(plugin)
        {
            this.AllowQuery = true;
            this.AllowDrag = false;
            base.Text = Resources.lblUsers;
            base.Image = base.ObjectBrowserPlugin.Images["User"];
            this._mnuSearch = new ObjectBrowserVerb(Resources.mnuSearch, new EventHandler(this.Search_Click));
            this._mnuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(this.Refresh_Click));
        }

        protected override void OnLoadItems()
        {
            // Declared outside the try so that finally can dispose it even when creating the smart
            // object or running the list method fails.
            SourceCode.Workflow.Common.HostedServers.SmartObjects smartObjectsService = null;
            try
            {
                smartObjectsService = new SourceCode.Workflow.Common.HostedServers.SmartObjects(SourceCode.Configuration.ConfigurationManager.HostServer);
                SourceCode.SmartObjects.Client.SmartObject SO = smartObjectsService.GetSmartObject(UserBrowserHelper.cGetLabelsName);
                // When the labels smart object is not found, the node stays empty and no message
                // is shown.
                if (SO != null)
                {
                    SourceCode.SmartObjects.Client.SmartListMethod slm = smartObjectsService.GetListMethod(SO, UserBrowserHelper.cGetLabelsMethod);
                    SourceCode.SmartObjects.Client.SmartObjectCollection soLabelList = smartObjectsService.ExecuteListMethod(slm);
                    foreach (SourceCode.SmartObjects.Client.SmartObject soLabel in soLabelList)
                    {
                        // Each result row is read through its own copy of the list method (matched
                        // by slm.Name), and the value of its "Name" return property is taken.
                        string name = smartObjectsService.GetListMethodReturnProperties(soLabel.ListMethods[slm.Name])["Name"].Value;
                        // The name serves as both the label and the label value;
                        // LabelItemTypes.User marks the child as belonging to the users category.
                        base.Items.Add(new UserBrowserUserLabelItem(base.ObjectBrowserPlugin, name, soLabel, name, UserBrowserHelper.LabelItemTypes.User), true);
                    }
                }
            }
            catch (Exception exception)
            {
                // Rows added before an exception remain as children.
                UserBrowserHelper.ShowErrorMessage(ObjectBrowserPlugin.WindowHandle, exception);
            }
            finally
            {
                if (smartObjectsService != null)
                {
                    // Runs on both success and failure, after the catch has shown any error.
                    smartObjectsService.Dispose();
                    smartObjectsService = null;
                }
            }
        }

        /// <summary>
        /// Unlike the other category nodes, this override doesn't call base.QueryMenu, so only
        /// Refresh and Search are added.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(this._mnuRefresh);
            e.Verbs.Add(this._mnuSearch);
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        private void Search_Click(object sender, EventArgs e)
        {
            UserBrowserHelper.ShowSearchWindow(this.ObjectBrowserPlugin);
        }
    }
}
