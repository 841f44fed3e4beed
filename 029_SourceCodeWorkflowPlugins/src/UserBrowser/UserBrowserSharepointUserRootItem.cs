/*
 * Builds the "SharePoint Users" category node. It adds one server child for each SharePoint URL
 * setting of the current environment that has a value. The environment comes from the plugin's
 * IEnvironmentLibraryService. Each server child later loads its own people tree from the URL it is
 * given. Refresh reloads the list, and Search opens the shared search window.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using System.Windows.Threading;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    public class UserBrowserSharepointUserRootItem : ObjectBrowserItem
    {

        private ObjectBrowserVerb _mnuSearch;
        private ObjectBrowserVerb _mnuRefresh;

        public UserBrowserSharepointUserRootItem(ObjectBrowserPlugin plugin)
            : base(plugin)
        {
            AllowQuery = true;
            AllowDrag = false;
            
            this.Text = Resources.String_UserBrowser_SharePointUsers;
            // The icon is looked up in the plugin's image list by a resource key.
            this.Image = this.ObjectBrowserPlugin.Images[Resources.String_UserBrowser_SharePoint];
            this._mnuSearch = new ObjectBrowserVerb(Resources.String_UserBrowser_Search, new EventHandler(Search_Click));
            this._mnuRefresh = new ObjectBrowserVerb(Resources.String_USerbrowser_Refresh, new EventHandler(Refresh_Click));

        }
        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }
        private void Search_Click(object sender, EventArgs e)
        {
            UserBrowserHelper.ShowSearchWindow(this.ObjectBrowserPlugin);
        }
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);
            e.Verbs.Add(this._mnuRefresh);
            e.Verbs.Add(this._mnuSearch);
        }
        protected override void OnLoadItems()
        {
            // Base loading runs first, then the server children are added.
            base.OnLoadItems();

            try
            {
                IEnvironmentLibraryService service = ObjectBrowserPlugin.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
                // If the service, its settings manager or the current environment is missing, the
                // node stays empty and no message is shown.
                if (service != null && service.EnvironmentSettingsManager != null && service.EnvironmentSettingsManager.CurrentEnvironment != null)
                {
                    #region Sharepoint server
                    // Environment fields are of mixed types. Only SharePointURL fields with a
                    // non-empty Value are kept. For example, two such fields with one left blank
                    // give a single child.
                    foreach (object field in service.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentFields)
                    {
                        if (field is SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL && !string.IsNullOrEmpty((field as SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL).Value))
                        {
                            // FieldName becomes the child's label, and Value is the URL the child
                            // connects to.
                            Items.Add(new UserBrowserSharepointUserServerItem(this.ObjectBrowserPlugin, 
                                (field as SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL).FieldName, 
                                (field as SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL).Value));
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Children added before an exception remain in the tree.
                UserBrowserHelper.ShowErrorMessage(this.ObjectBrowserPlugin.WindowHandle, ex);
            }
        }
    }
}
