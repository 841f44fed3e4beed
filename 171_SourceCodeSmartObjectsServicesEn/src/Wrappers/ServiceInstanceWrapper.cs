namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using Interfaces;
    using ServiceSDK.Objects;
    using System;

    /// <summary>
    /// Service Instance Wrapper.
    /// </summary>
    /// <seealso cref="IServiceInstance" />
    internal sealed class ServiceInstanceWrapper : IServiceInstance
    {
        /// <summary>
        /// The service instance.
        /// </summary>
        private readonly ServiceInstance _serviceInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceInstanceWrapper"/> class.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        public ServiceInstanceWrapper(ServiceInstance serviceInstance)
        {
            // Metadata, service objects and configuration are wrapped once at construction, so the
            // wrapped instance must already have them all.
            _serviceInstance = serviceInstance;
            this.MetaData = new MetadataWrapper(_serviceInstance.MetaData);
            this.ServiceObjects = new ServiceObjectsWrapper(_serviceInstance.ServiceObjects);
            this.ServiceConfiguration = new ServiceConfigurationWrapper(_serviceInstance.ServiceConfiguration);
        }

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        public Guid Guid => _serviceInstance.Guid;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get => _serviceInstance.Name;
            set => _serviceInstance.Name = value;
        }

        /// <summary>
        /// Gets or sets the meta data.
        /// </summary>
        /// <value>
        /// The meta data.
        /// </value>
        public IMetadata MetaData { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IServiceObjects"/> which API has access to.
        /// </summary>
        /// <value>
        /// The service objects.
        /// </value>
        public IServiceObjects ServiceObjects { get; set; }

        /// <summary>
        /// Gets or sets the service configuration.
        /// </summary>
        /// <value>
        /// The service configuration.
        /// </value>
        public IServiceConfiguration ServiceConfiguration { get; set; }
    }
}
