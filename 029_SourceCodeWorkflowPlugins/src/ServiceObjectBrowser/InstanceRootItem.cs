/*
 * Represents one service instance under a server node. When its children load, it fetches the
 * instance's service objects and folders from the management server as XML and merges both into
 * the ServiceInstance object. If the instance has any folder, only FolderRootItem nodes are added
 * and the service objects are reached through those folders; otherwise each service object becomes
 * an ObjectRootItem directly. The server object is borrowed from the ServerRootItem, and the
 * connection it opens is closed in a finally block, whether loading succeeds or fails. A Refresh
 * verb on the context menu reloads the node.
 */
using System;

using System.Drawing;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.SmartObjectBrowser;

using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Plugins.Properties;

using SourceCode.SmartObjects;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using System.ComponentModel;

namespace SourceCode.Workflow.Plugins.ServiceObjectBrowser
{
    internal class InstanceRootItem : ObjectBrowserItem
    {
        /// <summary>
        /// Creates a new instance of the <see cref="InstanceRootItem"/> class.
        /// </summary>
        public InstanceRootItem(ObjectBrowserPlugin plugin, ServerRootItem rootItem, Service service, ServiceInstance instance)
            : base(plugin)
        {
            _servicename = instance.Metadata.DisplayName;
            _displayname = instance.Metadata.DisplayName;
            // Unlike folder and object nodes, this node keeps the instance's own Guid.
            _serviceguid = instance.Guid;
            Service = service;
            Instance = instance;
            RootItem = rootItem;
            InitializeItem();
        }

        #region Properties
        private ServerRootItem _rootItem;
        private ServerRootItem RootItem
        {
            get { return _rootItem; }
            set { _rootItem = value; }
        }

        private Service _service;
        private Service Service
        {
            get { return _service; }
            set { _service = value; }
        }

        private ServiceInstance _instance;
        private ServiceInstance Instance
        {
            get { return _instance; }
            set { _instance = value; }
        }

        private String _servicename = String.Empty;
        private String ServiceName
        {
            get { return _servicename; }
            set { _servicename = value; }
        }

        private String _displayname = String.Empty;
        private String DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; }
        }

        private Guid _serviceguid = System.Guid.Empty;
        private Guid ServiceGuid
        {
            get { return _serviceguid; }
            set { _serviceguid = value; }
        }
        #endregion

        protected override void OnLoadItems()
        {
            try
            {
                // Reading ManagementServer runs the root's connect step, which creates the server
                // object if needed and opens its connection. This check therefore already opens
                // the connection that the finally block closes.
                if (_rootItem.ManagementServer != null)
                {
                    String allobjectsXML = String.Empty;
                    String folderObjectsXML = String.Empty;
                    
                    // Both replies are fetched before either is applied, and both use the instance
                    // Guid as the key.
                    allobjectsXML = RootItem.ManagementServer.GetServiceObjectCollection(Instance.Guid);
                    folderObjectsXML = RootItem.ManagementServer.GetServiceFolders(Instance.Guid);

                    // A null or empty reply leaves the instance's existing service objects as they
                    // are.
                    if (!String.IsNullOrEmpty(allobjectsXML))
                    {
                        Instance.UpdateServiceObjects(allobjectsXML);
                    }
                    if (!String.IsNullOrEmpty(folderObjectsXML))
                    {
                        Instance.UpdateServiceFolders(folderObjectsXML);
                        // The folders are sorted only after fresh folder XML is merged. With an
                        // empty reply, the existing order is kept.
                        Instance.Folders.Sort();
                    }

                    // Example: an instance with 2 folders and 5 service objects gets 2 folder
                    // nodes here and no object nodes.
                    if (Instance.Folders.Count > 0)
                    {
                        AddFolders();
                    }
                    else
                    {
                        foreach (ServiceObject serviceObject in Instance.ServiceObjects)
                        {
                            Items.Add(new ObjectRootItem(ObjectBrowserPlugin, RootItem, Service, Instance, serviceObject), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This overload also passes the stack trace, unlike the folder node's message.
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                    ObjectBrowserPlugin.WindowHandle,
                    Properties.Resources.MessageBoxTitle_General,
                    ex.Message, ex.StackTrace,
                    new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Continue }
                    );
            }
            finally
            {
                // The root's close step does nothing if no connection is open. Later readers of
                // ManagementServer open the connection again.
                RootItem.ManagementServerCloseConnection();
            }

        }

        /// <summary>
        /// The Refresh verb is added after the base verbs, so it appears after them in the menu.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);

            e.Verbs.Add(_refreshMenuItem);
        }

        #region ObjectBrowserItem

        #region ObjectBrowserItem
        private ObjectBrowserVerb _refreshMenuItem;
        #endregion

        private void InitializeItem()
        {
            // The verb must exist before QueryMenu adds it, which is why it is built during
            // construction.
            _refreshMenuItem = new ObjectBrowserVerb(Properties.Resources.MenuItemText_Refresh, new EventHandler(this.Refresh_Click));
            Text = ServiceName;
            Image = ObjectBrowserPlugin.Images["ServiceInstance"];
            AllowDrag = false;
            AllowQuery = true;
        }
        #endregion
        private void AddFolders()
        {
            try
            {
                foreach (Folder folder in Instance.Folders)
                {
                    Items.Add(new FolderRootItem(ObjectBrowserPlugin, RootItem, Service, Instance, folder));
                }
            }
            catch (Exception ex)
            {
                // The error goes up to OnLoadItems, which reports it and still closes the
                // connection.
                throw ex;
            }
        }
        #region RefreshClick
        private void Refresh_Click(object sender, EventArgs e)
        {
            // Reloading is left to the base Refresh, which runs this node's loading again.
            Refresh();
        }
        #endregion
    }
}
