/*
 * A node for one label that, when expanded, lists the users or groups under that label by running
 * SmartObject list methods on the host server. Each load opens a SmartObjects connection, writes
 * the selected label into the list method's required label property, runs the list, and adds one
 * child per returned row using its Name and FQN values. The connection is disposed in a finally
 * block whether or not the load succeeds. Group loads also fetch the user SmartObject once and
 * hand it to every group child, and any failure is shown in the shared error dialog.
 */
using System;


using SourceCode.Configuration;

using SourceCode.Hosting.Client.BaseAPI;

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
    public class UserBrowserUserLabelItem : ObjectBrowserItem {
        #region Globals
        SmartObject _labelSmartObject;
        /// <summary>
        /// The label value written into the list method's input before each load.
        /// </summary>
        string _selectedLabel;
        ObjectBrowserVerb _mnuRefresh;
        UserBrowserHelper.LabelItemTypes _labelItemType;
        #endregion

        /// <summary>
        /// Text and icon are set here, but children are fetched only when the node is expanded.
        /// </summary>
        public UserBrowserUserLabelItem(ObjectBrowserPlugin plugin, string itemName, SmartObject labelSmartObject, string selectedLabel, UserBrowserHelper.LabelItemTypes labelItemType) :
            base(plugin) {
            this.AllowQuery = true;
            this.AllowDrag = false;
            this.Text = itemName;
            this.Image = this.ObjectBrowserPlugin.Images["Label"];
            _labelSmartObject = labelSmartObject;
            _selectedLabel = selectedLabel;
            _labelItemType = labelItemType;

            _mnuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(Refresh_Click));
        }

        #region private properties
        public UserBrowserHelper.LabelItemTypes LabelItemType {
            get { return _labelItemType; }
        }

        SmartObject LabelSmartObject {
            get { return _labelSmartObject; }
            set { _labelSmartObject = value; }
        }

        string SelectedLabel {
            get { return _selectedLabel; }
            set { _selectedLabel = value; }
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Picks the load routine from the label kind set at construction.
        /// </summary>
        protected override void OnLoadItems() {
            switch (_labelItemType) {
                case UserBrowserHelper.LabelItemTypes.User:
                    LoadUsers();
                    break;
                case UserBrowserHelper.LabelItemTypes.Group:
                    LoadGroups();
                    break;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Runs the group list method with the label filled in and adds a UserBrowserGroupItem per
        /// row, passing the row's SmartObject, its FQN and the shared user SmartObject.
        /// </summary>
        void LoadGroups() {
            SourceCode.Workflow.Common.HostedServers.SmartObjects so = null;

            try {
                so = new SourceCode.Workflow.Common.HostedServers.SmartObjects(ConfigurationManager.HostServer);
                var groupSmartObject = so.GetSmartObject(UserBrowserHelper.cGetGroupsName);
                var getUsersListMethod = so.GetListMethod(groupSmartObject, UserBrowserHelper.cGetGroupsMethod);
                var getUsersRequiredProperties = so.GetListMethodRequiredProperties(getUsersListMethod);
                // The indexer requires that the group list method has this input; if it does not,
                // the exception is caught below and reported.
                getUsersRequiredProperties[UserBrowserHelper.cGroupLabelNameProperty].Value = SelectedLabel;

                // Fetched once through a separate short connection and shared by all group
                // children, rather than fetched again for each row.
                var groupUsers = this.GetGroupUserSmartObject();
                foreach (SmartObject item in so.ExecuteListMethod(getUsersListMethod)) {
                    // Reads each row's return values through its copy of the same list method,
                    // looked up by name.
                    var properties = so.GetListMethodReturnProperties(item.ListMethods[getUsersListMethod.Name]);
                    Items.Add(new UserBrowserGroupItem(this.ObjectBrowserPlugin, properties["Name"].Value, item, properties["FQN"].Value, this.SelectedLabel, groupUsers), true);
                }
            } catch (Exception ex) {
                UserBrowserHelper.ShowErrorMessage(this.ObjectBrowserPlugin.WindowHandle, ex);
            } finally {
                // Disposing here runs even after an error, so no connection is left open.
                if (so != null) {
                    so.Dispose();
                    so = null;
                }
            }
        }

        /// <summary>
        /// Opens a short-lived connection only to look up the user SmartObject, which is returned
        /// after that connection is disposed; on failure it shows the error and returns null.
        /// </summary>
        private SmartObject GetGroupUserSmartObject() {
            SmartObject so = null;
            using (var metaConnection = new SourceCode.Workflow.Common.HostedServers.SmartObjects(ConfigurationManager.HostServer)) {
                try {
                    so = metaConnection.GetSmartObject(UserBrowserHelper.cGetUsersName);
                } catch (Exception ex) {
                    ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
                }
            }
            return so;
        }

        /// <summary>
        /// Same steps as LoadGroups but against the user SmartObject, with the label in
        /// cLabelNameProperty; each row becomes a UserBrowserUserItem.
        /// </summary>
        void LoadUsers() {
            SourceCode.Workflow.Common.HostedServers.SmartObjects so = null;

            try {
                so = new SourceCode.Workflow.Common.HostedServers.SmartObjects(ConfigurationManager.HostServer);
                var userSmartObject = so.GetSmartObject(UserBrowserHelper.cGetUsersName);
                var getUsersListMethod = so.GetListMethod(userSmartObject, UserBrowserHelper.cGetUsersMethod);
                var getUsersRequiredProperties = so.GetListMethodRequiredProperties(getUsersListMethod);
                getUsersRequiredProperties[UserBrowserHelper.cLabelNameProperty].Value = SelectedLabel;

                foreach (SmartObject item in so.ExecuteListMethod(getUsersListMethod)) {
                    var properties = so.GetListMethodReturnProperties(item.ListMethods[getUsersListMethod.Name]);
                    Items.Add(new UserBrowserUserItem(this.ObjectBrowserPlugin, properties["Name"].Value, item, properties["FQN"].Value), true);
                }
            } catch (Exception ex) {
                UserBrowserHelper.ShowErrorMessage(this.ObjectBrowserPlugin.WindowHandle, ex);
            } finally {
                if (so != null) {
                    so.Dispose();
                    so = null;
                }
            }
        }
        #endregion

        #region Menu Events
        /// <summary>
        /// The base verbs are not added, so Refresh is the only menu entry on a label node.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e) {
            e.Verbs.Add(_mnuRefresh);
        }

        void Refresh_Click(object sender, EventArgs e) {
            this.Refresh();
        }
        #endregion
    }
}
