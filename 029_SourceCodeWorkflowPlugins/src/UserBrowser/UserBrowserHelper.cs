/*
 * Holds the shared constants, enums and helpers for the user browser nodes. The constants name the
 * SmartObjects, list methods and properties that label items query on the host server. The enums
 * pick how each node draws itself and what it loads when expanded. The two Initialize methods each
 * open a new role-manager connection to ConfigurationManager.HostServer, which node properties
 * create lazily or take from a parent. ShowSearchWindow opens a non-blocking search window that is
 * bound to a text box when the browser is hosted by one, and ShowErrorMessage is the common error
 * dialog.
 */
using System;
using System.Xml.Serialization;


using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Configuration;

using SourceCode.Utilities;

using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Design;
using SourceCode.SmartObjects.Management;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.Workflow.Plugins.Properties;

namespace SourceCode.Workflow.Plugins.UserBrowser {
    public class UserBrowserHelper : ObjectBrowserPlugin {

        #region Globals


        #region LabelSmartObject
        /// <summary>
        /// SmartObject names that label nodes look up; cGetUsersName serves both for listing users
        /// and for the user SmartObject handed to group children, and cGetUserDetails holds the
        /// same value.
        /// </summary>
        internal static string cGetLabelsName = "UMLabel";
        internal static string cGetUsersName = "UMUser";
        internal static string cGetGroupsName = "UMGroup";

        internal static string cGetUserDetails = "UMUser";

        /// <summary>
        /// List method names run on those SmartObjects; LoadUsers uses cGetUsersMethod and
        /// LoadGroups uses cGetGroupsMethod.
        /// </summary>
        internal static string cGetLabelsMethod = "Get_Labels";
        internal static string cGetUsersMethod = "Get_Users";
        internal static string cGetGroupsMethod = "GetGroups";

        internal static string cGetUserMethod = "Get_User_Details";

        internal static string cGetGroupMethod = "GetGroup";
        internal static string cGetGroupUsersMethod = "Get_Group_Users";

        /// <summary>
        /// Input property names that receive the selected label before a list runs:
        /// cLabelNameProperty for the user list, cGroupLabelNameProperty for the group list.
        /// </summary>
        internal static string cLabelNameProperty = "Label_Name";
        internal static string cGroupLabelNameProperty = "LabelName";
        internal static string cGroupNameProperty = "Group_name";

        internal static string cFqnProperty = "FQN";
        internal static string cGroupFqnProperty = "GroupID";
        #endregion

        #endregion

        /// <summary>
        /// The dialog is owned by windowHandle, shows ex.Message as its main text and the full
        /// ex.ToString() as detail, and offers only an OK button.
        /// </summary>
        internal static void ShowErrorMessage(IntPtr windowHandle, Exception ex) {
            ModalWindow.ShowMessage(windowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, ex.Message, ex.ToString(), ModalWindowButtonTypes.OK);
        }

        /// <summary>
        /// Show() returns at once, so the search window stays open alongside the designer; any
        /// failure while building it goes to the error dialog instead of propagating.
        /// </summary>
        public static void ShowSearchWindow(ObjectBrowserPlugin parent) {
            K2InputWindow kiw = null;
            SearchUsersGroups suw = null;
            try {
                kiw = new K2InputWindow();
                // Lets the WPF window take keyboard input while it is opened from a Windows Forms
                // message loop.
                System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(kiw);
                suw = new SearchUsersGroups();

                suw.CanvasModalWindow = kiw;
                // the following two methods connect to the SU window, do not remove.
                kiw.OkClick += new System.Windows.RoutedEventHandler(suw.WindowOKClick);
                kiw.CancelClick += new System.Windows.RoutedEventHandler(suw.WindowCancelClick);

                kiw.Title = Resources.lblSearchUsers;

                IObjectBrowserService boSvc = parent.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService;
                // OK stays hidden unless the browser service's parent is a K2TextBox; in that case
                // the button reads "Add" and results go into that box.
                kiw.OkVisible = false;
                if (boSvc != null) {
                    if (boSvc.Parent is K2TextBox) {
                        suw.BoundK2TextBox = boSvc.Parent as K2TextBox;
                        kiw.OkVisible = true;
                        kiw.OkCaption = Resources.lblAdd;
                    }
                }

                kiw.Content = suw;
                // Makes the plugin window the Win32 owner, so the search window stays above the
                // designer.
                var window = new System.Windows.Interop.WindowInteropHelper(kiw);
                window.Owner = parent.WindowHandle;
                kiw.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                kiw.Header = Resources.lblSearchTitle;
                kiw.Show();
            } catch (Exception ex) {
                ShowErrorMessage(parent.WindowHandle, ex);
            }
        }

        /// <summary>
        /// Each call opens a new connection to the configured host server, and the caller keeps it;
        /// node properties call this only when no manager has been assigned to them.
        /// </summary>
        internal static UserRoleManager InitializeRoleManager() {
            UserRoleManager urm = new UserRoleManager();
            urm.CreateConnection();
            urm.Connection.Open(ConfigurationManager.HostServer);
            return urm;
        }

        /// <summary>
        /// Same pattern as InitializeRoleManager, but for the server client that label lookups and
        /// user searches use.
        /// </summary>
        internal static SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer InitializeRoleManagerServer() {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = new SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer();
            urm.CreateConnection();
            urm.Connection.Open(ConfigurationManager.HostServer);
            return urm;
        }

        /// <summary>
        /// Chooses the icon, text and query/drag flags in UserBrowserRoleItem and
        /// UserBrowserRoleItemCategory.
        /// </summary>
        public enum RoleItemType : byte {
            User = 0,
            Group = 1,
            SmartObject = 2,
            Role = 3,
        }

        public enum RootType : byte {
            Role = 0,
            User = 1,
            Child = 2,
        }

        /// <summary>
        /// Chooses whether UserBrowserUserLabelItem loads users or groups when it is expanded.
        /// </summary>
        public enum LabelItemTypes : byte {
            User = 0,
            Group = 1,
        }

        public enum MemberType : byte {
            Includes = 0,
            Excludes = 1,
        }
    }
}
