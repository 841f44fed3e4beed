/*
 * A folder node that groups role members of one kind, such as users or groups, under a single
 * heading. The parent fills RoleItems, enables querying and hands over its role manager connection
 * before the folder is expanded. On expansion the folder turns each stored RoleItem into a
 * UserBrowserRoleItem of its own kind and passes the shared connection on. Refresh is the only
 * extra menu verb.
 */
using System;
using System.Collections.Generic;


using SourceCode.Configuration;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Common;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Design;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Common.HostedServers;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.Properties;

namespace SourceCode.Workflow.Plugins.UserBrowser {
    public class UserBrowserRoleItemCategory : ObjectBrowserItem {
        #region Globals

        ObjectBrowserVerb mnuRefresh;

        UserRoleManager _userRoleManager;
        /// <summary>
        /// Starts empty; the parent adds items before the folder is expanded.
        /// </summary>
        List<RoleItem> _roleItems;
        UserBrowserHelper.RoleItemType _containerType;

        #endregion

        public UserBrowserRoleItemCategory(ObjectBrowserPlugin plugin, UserBrowserHelper.RoleItemType containerType)
            : base(plugin) {
            // Not expandable until the parent adds at least one item and sets AllowQuery, so an
            // empty folder cannot be opened.
            this.AllowQuery = false;
            this.AllowDrag = false;
            _containerType = containerType;
            _roleItems = new List<RoleItem>();

            mnuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(Refresh_Click));

            this.InitializeItem();
        }

        #region Menu methods
        /// <summary>
        /// Lazily opens a connection if none was assigned; UserBrowserRoleMembers assigns its own
        /// so the whole subtree shares one.
        /// </summary>
        public UserRoleManager UserRoleManager {
            get {
                if (_userRoleManager == null)
                    _userRoleManager = UserBrowserHelper.InitializeRoleManager();
                return _userRoleManager;
            }
            internal set {
                _userRoleManager = value;
            }
        }

        internal List<RoleItem> RoleItems {
            get {
                return _roleItems;
            }
            set {
                _roleItems = value;
            }
        }

        public override void QueryMenu(QueryMenuEventArgs e) {
            base.QueryMenu(e);
            e.Verbs.Add(mnuRefresh);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Each stored item becomes a child of the same kind as this folder. Errors are shown as a
        /// message, and items added before the failure stay in the tree.
        /// </summary>
        protected override void OnLoadItems() {
            base.OnLoadItems();

            try {
                if (this.UserRoleManager != null && this.UserRoleManager.Connection.IsConnected) {

                    foreach (RoleItem item in _roleItems) {
                        var item2 = new UserBrowserRoleItem(this.ObjectBrowserPlugin, item, _containerType);
                        // The field is already set at this point, because the condition above read
                        // the property, which fills it in.
                        item2.UserRoleManager = _userRoleManager;
                        this.Items.Add(item2);
                    }
                }
            } catch (Exception ex) {
                ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
        }

        #endregion

        #region Private methods and events
        void Refresh_Click(object sender, EventArgs e) {
            this.Refresh();
        }

        /// <summary>
        /// SmartObject folders get a label but no icon; every other kind uses the matching
        /// registered image.
        /// </summary>
        private void InitializeItem() {
            switch (_containerType) {
                case UserBrowserHelper.RoleItemType.Group:
                    this.Image = this.ObjectBrowserPlugin.Images["Group"];
                    this.Text = Resources.lblGroups;
                    break;
                case UserBrowserHelper.RoleItemType.User:
                    this.Image = this.ObjectBrowserPlugin.Images["User"];
                    this.Text = Resources.lblUsers;
                    break;
                case UserBrowserHelper.RoleItemType.SmartObject:
                    this.Text = Resources.lblSmartObjects;
                    break;
                case UserBrowserHelper.RoleItemType.Role:
                    this.Image = this.ObjectBrowserPlugin.Images["Role"];
                    this.Text = Resources.lblRoles;
                    break;
            }
        }
        #endregion

    }
}
