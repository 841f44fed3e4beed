/*
 * Represents one service object in the tree, reached from an instance node or a folder node. When
 * its children load, it asks the management server for the object's definition by instance Guid
 * and object name. It merges the returned XML into the ServiceObject, sorts the object's methods
 * and adds one draggable ObjectMethodRootItem per method. Errors are rethrown to the caller
 * instead of being shown.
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
    internal class ObjectRootItem : ObjectBrowserItem
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ObjectRootItem"/> class.
        /// </summary>
        public ObjectRootItem(ObjectBrowserPlugin plugin, ServerRootItem rootItem, Service service, ServiceInstance instance, ServiceObject serviceObject)
            : base(plugin)
        {
            _servicename = serviceObject.Metadata.DisplayName;
            _displayname = serviceObject.Metadata.DisplayName;
            // A fresh Guid is made for each node, not taken from the service object.
            _serviceguid = Guid.NewGuid();
            RootItem = rootItem;
            Service = service;
            Instance = instance;
            ServiceObject = serviceObject;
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

        private ServiceObject _serviceObject;
        private ServiceObject ServiceObject
        {
            get { return _serviceObject; }
            set { _serviceObject = value; }
        }

        protected override void OnLoadItems()
        {
            try
            {
                // The instance Guid comes from the service object's own ServiceInstance, not from
                // the Instance field stored on this node. Reading ManagementServer opens the
                // root's connection first.
                String methodsXML = RootItem.ManagementServer.GetServiceInstanceServiceObject(ServiceObject.ServiceInstance.Guid, ServiceObject.Name);
                // A null or empty reply keeps the methods the object already has.
                if (!String.IsNullOrEmpty(methodsXML))
                {
                    ServiceObject.Update(methodsXML);
                }

                // The sort works in place on the shared ServiceObject, so each reload lists
                // methods in sorted order.
                ServiceObject.Methods.Sort();

                foreach (ServiceObjectMethod method in ServiceObject.Methods)
                {
                    // Each method node gets the internal name for its drag payload, the display
                    // name for its text and a new random Guid.
                    ObjectMethodRootItem objectMethod = new ObjectMethodRootItem(ObjectBrowserPlugin, Service, Instance, ServiceObject, method.Name, method.Metadata.DisplayName, System.Guid.NewGuid());
                    Items.Add(objectMethod);
                }
            }
            catch (Exception ex)
            {
                // The error is passed on to whatever called OnLoadItems.
                throw ex;
            }
        }

        #region ObjectBrowserItem

        private void InitializeItem()
        {
            // ServiceName holds the object's display name, set in the constructor.
            Text = ServiceName;
            Image = ObjectBrowserPlugin.Images["ServiceObjectItem"];
            AllowDrag = false;
            AllowQuery = true;
        }
        #endregion
    }
}
