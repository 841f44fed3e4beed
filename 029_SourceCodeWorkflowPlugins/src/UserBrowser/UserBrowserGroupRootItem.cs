/*
 * Forms the top Groups node of the user browser. Loading opens a SmartObjects connection to the
 * configured host server, runs the labels list method, and adds one group-kind
 * UserBrowserUserLabelItem for each returned label row; the connection is disposed afterwards
 * whether or not loading succeeded. Its menu offers Refresh and Search verbs, which are built once
 * in the constructor and handed out on every menu query.
 */
using System;
using SmartObject = SourceCode.SmartObjects.Client.SmartObject;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Framework.Design;
using SourceCode.Framework;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    public class UserBrowserGroupRootItem : ObjectBrowserItem
    {
        private ObjectBrowserVerb _mnuSearch;
        private ObjectBrowserVerb _mnuRefresh;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="plugin"></param>
        public UserBrowserGroupRootItem(ObjectBrowserPlugin plugin)
            :
            base(plugin)
        {
            AllowQuery = true;
            AllowDrag = false;
            Text = Properties.Resources.lblGroups;
            Image = ObjectBrowserPlugin.Images["Group"];

            // The verbs are created once, so the same instances are added on each menu query.
            _mnuSearch = new ObjectBrowserVerb(Properties.Resources.mnuSearch, new EventHandler(this.Search_Click));
            _mnuRefresh = new ObjectBrowserVerb(Properties.Resources.MenuItemText_Refresh, new EventHandler(this.Refresh_Click));

        }

        protected override void OnLoadItems()
        {
            SourceCode.Workflow.Common.HostedServers.SmartObjects hostedSmartObjects = null;

            try
            {
                hostedSmartObjects = new SourceCode.Workflow.Common.HostedServers.SmartObjects(SourceCode.Configuration.ConfigurationManager.HostServer);

                // If this returns null, the node is left with no children and no error is shown.
                SmartObject smGetLabels = hostedSmartObjects.GetSmartObject(UserBrowserHelper.cGetLabelsName);

                if (smGetLabels != null)
                {
                    SmartListMethod smGetLabelsMethod = hostedSmartObjects.GetListMethod(smGetLabels, UserBrowserHelper.cGetLabelsMethod);
                    foreach (SmartObject label in hostedSmartObjects.ExecuteListMethod(smGetLabelsMethod))
                    {

                        // Reads the Name return value from the row's own list method, looked up by
                        // the name of the method that was executed.
                        string labelName = hostedSmartObjects.GetListMethodReturnProperties(
                                                            label.ListMethods[smGetLabelsMethod.Name])
                                                            ["Name"].Value;

                        //Add each group label node as an item
                        Items.Add(new UserBrowserUserLabelItem(ObjectBrowserPlugin, labelName, label, labelName, UserBrowserHelper.LabelItemTypes.Group), true);
                    }
                }
            }
            catch (Exception ex)
            {
               // Any failure, including a connection error, goes to the shared error dialog;
               // labels added before the failure remain.
               UserBrowserHelper.ShowErrorMessage(ObjectBrowserPlugin.WindowHandle, ex);
            }
            finally
            {
                // Disposal sits in finally so the connection is released even after an exception.
                if (hostedSmartObjects != null)
                {
                    hostedSmartObjects.Dispose();
                    hostedSmartObjects = null;
                }
            }
        }

        #region QueryMenu

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            // Refresh is listed before Search.
            e.Verbs.Add(_mnuRefresh);
            e.Verbs.Add(_mnuSearch);
        }

        #endregion

        #region Event Handlers

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        private void Search_Click(object sender, EventArgs e)
        {
            // Search is handed to UserBrowserHelper along with the owning plugin.
            UserBrowserHelper.ShowSearchWindow(this.ObjectBrowserPlugin);
        }
        #endregion

    }
}
