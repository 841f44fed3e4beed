/*
 * Top node of the user browser. On expansion it adds four fixed category nodes in this order:
 * roles, users, groups and SharePoint users. Each category loads its own contents later. The node
 * itself cannot be dragged. Its Refresh verb reloads the tree below it, and its Search verb opens
 * the shared search window.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    public class UserBrowserRootItem : ObjectBrowserItem
    {
        private ObjectBrowserVerb _mnuRefresh;
        private ObjectBrowserVerb _mnuSearch;
        private const string _cSoMethod = "Get_Labels";
        private SourceCode.Security.UserRoleManager.Management.UserRoleManager _userRoleManager;

        public UserBrowserRootItem(ObjectBrowserPlugin plugin)
            : base(plugin)
        {
            // Declares UserFieldPart as the type of object found under this node, which is the
            // part the role and user nodes serialize when dragged.
            base.ContainedTypes = new Type[] { typeof(UserFieldPart) };
            this.AllowQuery = true;
            this.AllowDrag = false;
            base.Text = Resources.PluginName_UserBrowser;
            this._mnuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(this.Refresh_Click));
            this._mnuSearch = new ObjectBrowserVerb(Resources.mnuSearch, new EventHandler(this.Search_Click));
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);
            e.Verbs.Add(this._mnuRefresh);
            e.Verbs.Add(this._mnuSearch);
        }

        protected override void OnLoadItems()
        {
            // The base load runs before the categories are added here, whereas the role container
            // calls it after adding its children.
            base.OnLoadItems();
            try
            {
                // Tree order follows Add order. If one constructor throws, the categories already
                // added remain, the rest are skipped, and the error is shown.
                base.Items.Add(new UserBrowserRoleRoot(base.ObjectBrowserPlugin));
                base.Items.Add(new UserBrowserUserRootItem(base.ObjectBrowserPlugin));
                base.Items.Add(new UserBrowserGroupRootItem(base.ObjectBrowserPlugin));
                base.Items.Add(new UserBrowserSharepointUserRootItem(base.ObjectBrowserPlugin));
            }
            catch (Exception exception)
            {
                UserBrowserHelper.ShowErrorMessage(ObjectBrowserPlugin.WindowHandle, exception);
            }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        private void Search_Click(object sender, EventArgs e)
        {
            UserBrowserHelper.ShowSearchWindow(this.ObjectBrowserPlugin);
        }

        /// <summary>
        /// Creates the manager through InitializeRoleManager only on the first read; the internal
        /// setter can replace it.
        /// </summary>
        public SourceCode.Security.UserRoleManager.Management.UserRoleManager UserRoleManager
        {
            get
            {
                if (this._userRoleManager == null)
                {
                    this._userRoleManager = UserBrowserHelper.InitializeRoleManager();
                }
                return this._userRoleManager;
            }
            internal set
            {
                this._userRoleManager = value;
            }
        }
    }
}
