/*
 * Represents one workflow-server environment field as the top node for a server. It owns the
 * SmartObjectManagementServer that every node below it uses. The connection opens lazily: reading
 * ManagementServer, or fetching the explorer, calls ManagementServerConnect, which creates the
 * server object and its connection and opens them with the field's connection string, each only if
 * missing. Child nodes close it again through ManagementServerCloseConnection. The
 * ServiceExplorer, which lists services and their instances, is fetched once and cached.
 * OnLoadItems sorts it and adds an InstanceRootItem for every instance of every service, passing
 * itself so the children can reach the same server object.
 */
using System;

using System.Drawing;
using System.Diagnostics;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.SmartObjectBrowser;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Plugins.Properties;

using SourceCode.SmartObjects;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Workflow.Plugins.ServiceObjectBrowser
{
    internal class ServerRootItem : EnvironmentPluginField
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ServerRootItem"/> class.
        /// </summary>
        public ServerRootItem(ObjectBrowserPlugin plugin, SourceCode.EnvironmentSettings.Client.EnvironmentField browserField)
            : base(plugin, browserField)
        {
            // Other field types leave _serviceField null. InitializeItem then reads
            // _serviceField.FieldName, so this node needs a WorkflowServiceField.
            if (browserField is WorkflowServiceField)
            {
                _serviceField = browserField as WorkflowServiceField;
            }

            InitializeItem();
        }

        #region Properties
        private ServiceExplorer _explorer = null;
        internal ServiceExplorer Explorer
        {
            get
            {
                // If fetching fails, its handler shows a message and _explorer stays null. The
                // next read then tries again.
                if (_explorer == null)
                {
                    GetServiceExplorer();
                }
                return _explorer;
            }
        }

        private String _itemName = String.Empty;
        private String ItemName
        {
            get { return _itemName; }
            set { _itemName = value; }
        }

        private SmartObjectManagementServer _managementServer;
        internal SmartObjectManagementServer ManagementServer
        {
            get
            {
                // Every read runs the connect step. The step only does work for parts that are
                // missing or closed, so reading an open server costs three checks.
                ManagementServerConnect();
                return _managementServer;
            }
            // After a new server object is assigned, the next read connects it.
            set { _managementServer = value; }
        }
        #endregion

        #region methods

        protected override void OnLoadItems()
        {
            try
            {
                // The explorer is null after a failed fetch, and the node then stays empty.
                if (Explorer != null)
                {
                    // All levels are sorted in place on the cached explorer, so later loads and
                    // the instance nodes see the same order.
                    Explorer.Services.Sort();
                    foreach (Service sysInstance in Explorer.Services)
                    {
                        sysInstance.ServiceInstances.Sort();
                        foreach (ServiceInstance serviceInstance in sysInstance.ServiceInstances)
                        {
                                serviceInstance.ServiceObjects.Sort();
                        }
                    }
                    
                    // Instances are added flat under the server, in sorted service order, then in
                    // sorted instance order within each service.
                    foreach (Service sysInstance in Explorer.Services)
                    {
                        foreach (ServiceInstance instance in sysInstance.ServiceInstances)
                        {
                            Items.Add(new InstanceRootItem(ObjectBrowserPlugin, this, sysInstance, instance), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                    ObjectBrowserPlugin.WindowHandle,
                    Properties.Resources.MessageBoxTitle_General,
                    ex.Message, ex.StackTrace,
                    new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Continue }
                    );
            }
        }

        #region Context Menu Methods

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);
            e.Verbs.Add(_refreshMenuItem);
        }
        #endregion
        #endregion

        #region ObjectBrowserItem

        #region Properties
        public override string Description
        {
            // The description text comes from the shared environment-plugin helper, not from this
            // node's fields.
            get { return EnvironmentPluginHelper.GetFieldDescription(this); }
        }
        #endregion

        private ObjectBrowserVerb _refreshMenuItem;
        private void InitializeItem()
        {
            // The verb must exist before QueryMenu adds it.
            _refreshMenuItem = new ObjectBrowserVerb(Properties.Resources.MenuItemText_Refresh, new EventHandler(this.Refresh_Click));
            ItemName = _serviceField.FieldName;
            Text = _serviceField.FieldName;
            Image = ObjectBrowserPlugin.Images["ServerRootItem"];
            AllowDrag = false;
            AllowQuery = true;
        }
        #endregion
        #region Methods

        private void GetServiceExplorer()
        {
            try
            {
                // The explicit connect is needed because the field is read directly here and not
                // through the ManagementServer getter.
                ManagementServerConnect();
                // The explorer is fetched at the Instances level. Service objects and folders are
                // fetched later, per instance, by InstanceRootItem.
                _explorer = ServiceExplorer.Create(_managementServer.GetServiceExplorer(ServiceExplorerLevel.Instances));
            }
            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, Properties.Resources.MessageBoxTitle_General, ex.Message, ex.StackTrace, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Continue });
            }
            finally
            {
                // The connection is closed even after a successful fetch. Later readers of
                // ManagementServer reopen it.
                ManagementServerCloseConnection();
            }
        }

        private void ManagementServerConnect()
        {
            // Creation, connection and opening are checked separately, so a closed connection is
            // reopened without replacing the server object.
            if (_managementServer == null)
            {
                _managementServer = new SmartObjectManagementServer();
            }
            if (_managementServer.Connection == null)
            {
                _managementServer.CreateConnection();
            }
            if (!_managementServer.Connection.IsConnected)
            {
                _managementServer.Connection.Open(_serviceField.ConnectionString);
            }
        }

        /// <summary>
        /// This does nothing when no server object or connection exists, or when the connection is
        /// already closed.
        /// </summary>
        internal void ManagementServerCloseConnection()
        {
            if (_managementServer != null && _managementServer.Connection != null)
            {
                if (_managementServer.Connection.IsConnected)
                {
                    _managementServer.Connection.Close();
                }
            }
        }
        #endregion
        #region Instance Variables
        private WorkflowServiceField _serviceField;
        #endregion
        #region RefreshClick
        private void Refresh_Click(object sender, EventArgs e)
        {
            // The base Refresh runs first. Then a fresh explorer replaces the cached one, and the
            // next load reads it.
            Refresh();
            GetServiceExplorer();
        }
        #endregion
    }
}
