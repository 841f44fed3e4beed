/*
 * Represents one role member (user, group, SmartObject or role) as a node in the user browser
 * tree. The kind passed in decides the icon, text and whether the node can be expanded or dragged.
 * Group nodes expand by splitting the group name into label and name, then asking the role manager
 * server for that group's users and adding a user node for each. User and role nodes can be
 * dragged, and a drag produces a static-value UserFieldPart serialized to a stream. Both role
 * manager connections are created lazily per node unless a parent assigns one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using System.IO;
using System.Xml.XPath;

using SourceCode.Configuration;

using SourceCode.Utilities;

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
    public class UserBrowserRoleItem : ObjectBrowserItem {
        #region Globals

        /// <summary>
        /// Cast to GroupItem or UserItem according to _itemType, so the two must agree or
        /// InitializeItem hits a null.
        /// </summary>
        RoleItem _roleItem;

        ObjectBrowserVerb mnuRefresh;
        UserRoleManager _userRoleManager;
        UserRoleManagerServer _userRoleManagerServer;

        UserBrowserHelper.RoleItemType _itemType;

        #endregion

        public UserBrowserRoleItem(ObjectBrowserPlugin plugin,
            RoleItem roleItem,
            UserBrowserHelper.RoleItemType itemType)
            : base(plugin) {
            // Defaults that InitializeItem then adjusts per kind: groups stay expandable, while
            // users and roles become draggable leaves.
            this.AllowQuery = true;
            this.AllowDrag = false;

            _roleItem = roleItem;
            _itemType = itemType;

            mnuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(Refresh_Click));

            // Must run after _roleItem and _itemType are set, because it reads both.
            this.InitializeItem();
        }

        #region Menu methods
        /// <summary>
        /// The first read opens a connection through InitializeRoleManager; a parent category
        /// passes in its own through the internal setter so its children reuse one connection.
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

        /// <summary>
        /// No parent assigns this one, so each node opens its own server connection the first time
        /// GetLabel or QueryGroupItems needs it.
        /// </summary>
        public UserRoleManagerServer UserRoleManagerServer {
            get {
                if (_userRoleManagerServer == null)
                    _userRoleManagerServer = UserBrowserHelper.InitializeRoleManagerServer();
                return _userRoleManagerServer;
            }
            internal set {
                _userRoleManagerServer = value;
            }
        }

        /// <summary>
        /// Keeps the base verbs and appends Refresh.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e) {
            base.QueryMenu(e);
            e.Verbs.Add(mnuRefresh);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Only group nodes load children; for other kinds the connected check runs but nothing is
        /// added. Reading UserRoleManager here can open a connection, and any failure is shown as a
        /// message instead of being thrown.
        /// </summary>
        protected override void OnLoadItems() {
            base.OnLoadItems();

            try {
                if (this.UserRoleManager != null && this.UserRoleManager.Connection.IsConnected) {
                    switch (this._itemType) {
                        case UserBrowserHelper.RoleItemType.Group:
                            this.QueryGroupItems();
                            break;
                    }
                }
            } catch (Exception ex) {
                ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// Built again on every drag from the node's current Text.
        /// </summary>
        public override object DragData {
            get {
                return this.GetDragDataObject();
            }
        }

        /// <summary>
        /// Drop targets that accept persisted UserFieldPart objects read the data in this format.
        /// </summary>
        public override string DragDataFormat {
            get {
                return ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }

        #endregion

        #region Private methods and events
        void Refresh_Click(object sender, EventArgs e) {
            this.Refresh();
        }

        /// <summary>
        /// Wraps the node text as a static, value-type UserFieldPart and serializes it with
        /// CloneToStream; if that fails the error is shown and null is returned as the drag data.
        /// </summary>
        object GetDragDataObject() {
            MemoryStream ms = null;
            try {
                var ufp = new UserFieldPart(this.Text, UserFieldPart.UserPartTypes.StaticValue);
                ufp.IsValueType = true;
                ms = ufp.CloneToStream();
            } catch (Exception ex) {
                ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
            return ms;
        }

        /// <summary>
        /// Drops everything up to and including the first colon: "Label:Name" gives "Name", "A:B:C"
        /// gives "B:C", a name with no colon comes back unchanged, and null stays null.
        /// </summary>
        string StripLabel(string name) {
            if (name != null) {
                if (name.IndexOf(":") != -1) {
                    return name.Substring(name.IndexOf(":") + 1);
                } else {
                    return name;
                }
            } else return null;
        }

        /// <summary>
        /// Returns the text before the first colon ("Label:Name" gives "Label"); with no colon it
        /// asks the server for its default label name, and null stays null.
        /// </summary>
        string GetLabel(string name) {
            if (name != null) {
                if (name.IndexOf(":") != -1) {
                    return name.Substring(0, name.IndexOf(":"));
                } else {
                    return UserRoleManagerServer.GetDefaultLabelName();
                }
            } else return null;
        }

        /// <summary>
        /// Takes the label from the group's full name, gets that label's user property names, and
        /// searches for the group's users with the label stripped from the name. Each IUser result
        /// becomes a user child built from its UserID; other result types are skipped, and a null
        /// result adds nothing.
        /// </summary>
        void QueryGroupItems() {
            try {
                var groupItem = _roleItem as GroupItem;
                string labelName = this.GetLabel(groupItem.Name);
                var props = UserRoleManagerServer.QueryUserProperties(labelName);

                var propertyNames = new System.Collections.Generic.Dictionary<String, Object>();
                // Only the keys matter here, and each gets a null value; a duplicate key makes Add
                // throw, which the catch below reports.
                foreach (var item in props) {
                    propertyNames.Add(item.Key, null);
                }
                var users = UserRoleManagerServer.FindUsers(StripLabel(groupItem.Name), propertyNames, labelName);
                if (users != null) {
                    foreach (var item in users) {
                        if (item is SourceCode.Hosting.Server.Interfaces.IUser) {
                            var user = (item as SourceCode.Hosting.Server.Interfaces.IUser);
                            this.Items.Add(new UserBrowserRoleItem(this.ObjectBrowserPlugin, new UserItem(user.UserID), UserBrowserHelper.RoleItemType.User));
                        }
                    }
                }
            } catch (Exception ex) {
                ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// SmartObject and role nodes get an icon and flags but no Text.
        /// </summary>
        private void InitializeItem() {
            switch (_itemType) {
                case UserBrowserHelper.RoleItemType.Group:
                    // Group nodes keep the full "Label:Name" text, which GetLabel and StripLabel
                    // split apart later when the node is expanded.
                    this.Image = this.ObjectBrowserPlugin.Images["Group"];
                    this.AllowQuery = true;
                    var group = _roleItem as GroupItem;
                    this.Text = group.Name;
                    break;
                // User nodes are draggable leaves, and their Text becomes the dragged value.
                case UserBrowserHelper.RoleItemType.User:
                    this.Image = this.ObjectBrowserPlugin.Images["User"];
                    this.AllowDrag = true;
                    this.AllowQuery = false;
                    var user = _roleItem as UserItem;
                    this.Text = user.Name;
                    break;
                case UserBrowserHelper.RoleItemType.SmartObject:
                    this.Image = this.ObjectBrowserPlugin.Images["SmartObject"];
                    this.AllowQuery = false;
                    break;
                case UserBrowserHelper.RoleItemType.Role:
                    this.Image = this.ObjectBrowserPlugin.Images["Role"];
                    this.AllowDrag = true;
                    this.AllowQuery = false;
                    break;
            }
        }
        #endregion
    }
}
