/*
 * Shows a role's member list as one expandable node. At construction it reads the role's items and
 * shows a closed folder that cannot be expanded when there are none, or an open folder otherwise.
 * On expansion it sorts the items into a Users folder and a Groups folder, each sharing this
 * node's role manager connection, and adds both folders under itself.
 */
using System;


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
using Role = SourceCode.Security.UserRoleManager.Management.Role;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.Properties;

namespace SourceCode.Workflow.Plugins.UserBrowser {
    public class UserBrowserRoleMembers : ObjectBrowserItem {
        #region Globals

        Role _role;

        ObjectBrowserVerb mnuRefresh;

        UserRoleManager _userRoleManager;
        private UserBrowserHelper.MemberType _memberType;
        /// <summary>
        /// Taken from the role in InitializeItem and read again each time the node is expanded.
        /// </summary>
        RoleItemCollection<Role, RoleItem> _roleItems;

        #endregion

        public UserBrowserRoleMembers(ObjectBrowserPlugin plugin,
            Role role,
            UserBrowserHelper.MemberType memberType)
            : base(plugin) {
            // InitializeItem turns querying off again when the role has no items.
            this.AllowQuery = true;
            this.AllowDrag = false;

            _role = role;
            _memberType = memberType;

            mnuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(Refresh_Click));
            this.InitializeItem();
        }

        #region Menu methods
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

        public override void QueryMenu(QueryMenuEventArgs e) {
            base.QueryMenu(e);
            e.Verbs.Add(mnuRefresh);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// The check reads UserRoleManager, which can open a connection; that same manager object
        /// is then given to every folder created below.
        /// </summary>
        protected override void OnLoadItems() {
            base.OnLoadItems();

            try {
                if (this.UserRoleManager != null && this.UserRoleManager.Connection.IsConnected) {

                    var userItems = new UserBrowserRoleItemCategory(this.ObjectBrowserPlugin, UserBrowserHelper.RoleItemType.User);
                    userItems.UserRoleManager = this.UserRoleManager;

                    var groupItems = new UserBrowserRoleItemCategory(this.ObjectBrowserPlugin, UserBrowserHelper.RoleItemType.Group);
                    groupItems.UserRoleManager = this.UserRoleManager;

                    var soItems = new UserBrowserRoleItemCategory(this.ObjectBrowserPlugin, UserBrowserHelper.RoleItemType.SmartObject);
                    soItems.UserRoleManager = this.UserRoleManager;

                    var roleItems = new UserBrowserRoleItemCategory(this.ObjectBrowserPlugin, UserBrowserHelper.RoleItemType.Role);
                    roleItems.UserRoleManager = this.UserRoleManager;

                    // Items that are neither UserItem nor GroupItem are ignored; a folder becomes
                    // expandable once it receives its first item.
                    foreach (RoleItem item in _roleItems) {
                        if (item is UserItem) {
                            userItems.RoleItems.Add(item);
                            userItems.AllowQuery = true;
                        } else if (item is GroupItem) {
                            groupItems.RoleItems.Add(item);
                            groupItems.AllowQuery = true;
                        }
                    }

                    // Both folders are added even when empty; an empty one keeps AllowQuery false
                    // and cannot be opened.
                    this.Items.Add(userItems);
                    this.Items.Add(groupItems);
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
        /// Requires a non-null role; the item count alone picks the icon and whether the node can
        /// expand, for example zero items gives a closed folder that cannot be expanded.
        /// </summary>
        private void InitializeItem() {
            this.Text = Resources.lblIncludes;
            _roleItems = _role.RoleItems;
            if (_roleItems.Count <= 0) {
                this.Image = this.ObjectBrowserPlugin.Images["ClosedFolder"];
                this.AllowQuery = false;
            } else {
                this.Image = this.ObjectBrowserPlugin.Images["OpenFolder"];
            }
        }
        #endregion

    }
}
