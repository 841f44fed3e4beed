/*
 * Represents one service folder as a node in the browser tree. The constructor takes the folder's
 * display name as the node text and stores the server root, service and instance the folder
 * belongs to. When the node's children are loaded, OnLoadItems first adds a sub-node for each
 * nested folder, sorted, and then one ObjectRootItem for each service object held directly in the
 * folder. Every child gets the same server root, service and instance unchanged, so all nodes
 * below one instance share the root's management server object. Errors while building children are
 * shown in a modal message instead of being thrown.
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

namespace SourceCode.Workflow.Plugins.ServiceObjectBrowser
{
    internal class FolderRootItem : ObjectBrowserItem
    {
        /// <summary>
        /// Creates a new instance of the <see cref="FolderRootItem"/> class.
        /// </summary>
        public FolderRootItem(ObjectBrowserPlugin plugin, ServerRootItem rootItem, Service service, ServiceInstance instance, Folder folderObject)
            : base(plugin)
        {
            // The internal name and the display name both come from the folder's display name.
            _servicename = folderObject.Metadata.DisplayName;
            _displayname = folderObject.Metadata.DisplayName;
            // Each node gets a fresh Guid, so two nodes built for the same folder carry different
            // values.
            _serviceguid = Guid.NewGuid();
            RootItem = rootItem;
            Service = service;
            Instance = instance;
            FolderObject = folderObject;
            InitializeItem();
        }

        private ServerRootItem _rootItem;
        public ServerRootItem RootItem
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

        private Folder _folder;
        private Folder FolderObject
        {
            get { return _folder; }
            set { _folder = value; }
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

        protected override void OnLoadItems()
        {
			try
			{
				// AddFolders runs only when nested folders exist.
				if (FolderObject.Folders.Count > 0)
				{
					AddFolders();
				}

				// No server call is made here. The objects are whatever the folder already holds,
				// as filled when the instance node merged the server's folder XML.
				foreach (ServiceObject serviceObject in FolderObject.ServiceObjects)
				{
					Items.Add(new ObjectRootItem(ObjectBrowserPlugin, RootItem, Service, Instance, serviceObject));
				}
			}
            catch (Exception ex)
            {
                // Only the Continue button is offered. Nodes added before the failure stay in
                // Items.
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                    ObjectBrowserPlugin.WindowHandle,
                    ModalWindowIconTypes.Information,
                    Properties.Resources.MessageBoxTitle_General,
                    ex.Message,
                    new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Continue }
                    );
            }
        }

        #region ObjectBrowserItem

        /// <summary>
        /// Folders cannot be dragged; only method nodes supply drag data.
        /// </summary>
        private void InitializeItem()
        {
            Text = FolderObject.Metadata.DisplayName;
            Image = ObjectBrowserPlugin.Images["ServiceFolder"];
            AllowDrag = false;
            AllowQuery = true;
        }
        #endregion
        private void AddFolders()
        {
			try
			{
				// The sort works in place on the shared Folder object, so the new order also holds
				// wherever else that collection is read.
				FolderObject.Folders.Sort();
				foreach (Folder folder in FolderObject.Folders)
				{
					// Each nested folder becomes another FolderRootItem, which builds its own
					// children only when its own OnLoadItems runs.
					Items.Add(new FolderRootItem(ObjectBrowserPlugin, RootItem, Service, Instance, folder));
				}
			}
			catch (Exception ex)
			{
                // AddFolders handles its own errors. A failure here therefore still lets
                // OnLoadItems go on and add the folder's service objects.
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle,
                    ModalWindowIconTypes.Information,
                    Properties.Resources.MessageBoxTitle_General,
                    ex.Message,
                    new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Continue }
                    );
			}
        }
    }
}
