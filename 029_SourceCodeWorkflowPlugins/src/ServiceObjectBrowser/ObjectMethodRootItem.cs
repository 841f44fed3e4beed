/*
 * Represents one method of a service object as a leaf node that can be dragged onto a design
 * surface. On first request, its drag payload is built from the method name, the owning service
 * object's name and the service instance. These go into a ServiceMethodFieldPart, which
 * CloneToStream serializes; the result is cached for later drags. The payload is offered in the
 * persistable-object clipboard format, so drop targets reading that format can rebuild the field
 * part.
 */
using System;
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
    internal class ObjectMethodRootItem : ObjectBrowserItem
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ObjectMethodRootItem"/> class.
        /// </summary>
        public ObjectMethodRootItem(ObjectBrowserPlugin plugin, Service service, ServiceInstance instance, ServiceObject serviceObject, string serviceName, String serviceDisplayName, Guid serviceGuid)
            : base(plugin)
        {
            // The visible text is the method's display name, while _servicename holds the method
            // name that the drag payload uses.
            Text = serviceDisplayName;
            _servicename = serviceName;
            _displayname = serviceDisplayName;
            _serviceGuid = serviceGuid;
            Service = service;
            Instance = instance;
            ServiceObject =  serviceObject;
            InitializeItem();
        }

        #region Properties
        /// <summary>
        /// This caches the serialized payload. Setting it back to null makes the next DragData read
        /// build it again.
        /// </summary>
        private Object itemDragData = null;
        public Object ItemDragData
        {
            get { return itemDragData; }
            set { itemDragData = value; }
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

        private ServiceObject _serviceObject;
        private ServiceObject ServiceObject
        {
            get { return _serviceObject; }
            set { _serviceObject = value; }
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

        private Guid _serviceGuid = System.Guid.Empty;
        private Guid ServiceGuid
        {
            get { return _serviceGuid; }
            set { _serviceGuid = value; }
        }

        /// <summary>
        /// The payload is built lazily. The first drag serializes the method, and later drags
        /// return the same stream object.
        /// </summary>
        public override object DragData
        {
            get
            {
                if (ItemDragData == null)
                {
                    ItemDragData = GetDragData();  
                }
                return ItemDragData;
            }
        }

        /// <summary>
        /// Drop targets must accept this format to receive the payload.
        /// </summary>
        public override string DragDataFormat
        {
            get { return SourceCode.Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat; }
        }
        #endregion
      
        #region ObjectBrowserItem

        private void InitializeItem()
        {
            Image = ObjectBrowserPlugin.Images["ServiceMethodItem"];
            // Among the node types in these files, only this one allows dragging; it also turns
            // querying off.
            AllowDrag = true;
            AllowQuery = false;
        }
        #endregion
        #region Methods

        private object GetDragData()
        {
            ServiceMethodFieldPart serviceMethod = new ServiceMethodFieldPart();
            // The caller passes method.Name here, not the display name, so the payload names the
            // method by its internal name.
            serviceMethod.ObjectMethodName = _servicename;
            serviceMethod.ObjectName = ServiceObject.Name;
            // The whole ServiceInstance object goes into the part, so the drop target knows which
            // instance the method belongs to.
            serviceMethod.PartServiceInstance = Instance;
            // The cast requires ServiceMethodFieldPart to be a PersistableObject; otherwise it
            // throws InvalidCastException.
            PersistableObject po = (PersistableObject)serviceMethod;
            return po.CloneToStream();
        }
        #endregion
    }
}
