/*
 * Declares the state of a service instance: its service objects, folders, extender, metadata and
 * configuration, plus the identity of the service it instantiates. The constructor builds the
 * collections with the instance as their owner, while reading and writing happen in the other part
 * of this class. Service and ExecutionBlock expose the parent through Container, and which of them
 * is set decides the XML shape used.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public partial class ServiceInstance : ContainerXmlTextSerializable, IMetadata, IServiceInstance
    {
        private FolderCollection _folders;
        private bool _isExtendible;
        private bool _isPopulated;
        private ServiceObjectCollection _serviceObjects;
        private ServiceConfiguration _serviceConfiguration;
        private ServiceExtender _extender = new ServiceExtender();
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private string _name = string.Empty;
        private string _serviceType = string.Empty;

        #region Constructors

        public ServiceInstance()
        {
            // Both collections are created with this instance as owner, so they exist even when
            // nothing is read.
            _serviceObjects = new ServiceObjectCollection(this);
            _folders = new FolderCollection(this);
            _serviceConfiguration = new ServiceConfiguration();
        }

        #endregion Constructors

        #region Properties

        public ExecutionBlock ExecutionBlock
        {
            // Null unless the instance sits under an ExecutionBlock; Service below is likewise
            // null unless the container is a Service.
            get { return Container as ExecutionBlock; }
        }

        public string ExecutionBlockName
        {
            // Goes through ExecutionBlock, so it needs an ExecutionBlock container.
            get { return this.ExecutionBlock.Name; }
        }

        public ServiceExtender Extender
        {
            get { return _extender; }

            protected set { _extender = value; }
        }

        public FolderCollection Folders
        {
            get { return _folders; }

            protected set { _folders = value; }
        }

        /// <summary>
        /// Indicates whether the ServiceObject can create service object extensions.
        /// </summary>
        public bool IsExtendible
        {
            get { return _isExtendible; }

            internal set { _isExtendible = value; }
        }

        public bool IsPopulated
        {
            get { return _isPopulated; }

            set { _isPopulated = value; }
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }

            internal set { _metadata = value; }
        }

        public Service Service
        {
            get { return Container as Service; }
        }

        /// <summary>
        /// Exposed through the interface, while the read and write methods use the concrete field
        /// directly.
        /// </summary>
        public IServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfiguration; }
        }

        /// <summary>
        /// the Guid of the service instantiated by the service instance
        /// </summary>
        public Guid ServiceGuid { get; set; }

        /// <summary>
        /// the Name of the service instantiated by the service instance
        /// </summary>
        public string ServiceName { get; set; }

        public ServiceObjectCollection ServiceObjects
        {
            get { return _serviceObjects; }

            protected set { _serviceObjects = value; }
        }

        IEnumerable<IServiceObject> IServiceInstance.ServiceObjects
        {
            // Interface view of the same collection that ServiceObjects returns.
            get { return _serviceObjects; }
        }


        public string ServiceType
        {
            get { return _serviceType; }

            internal set { _serviceType = value; }
        }

        #endregion Properties
    }
}
