namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using System;
    using Interfaces;
    using ServiceSDK;

    /// <summary>
    /// Service Assembly Base wrapper.
    /// </summary>
    /// <seealso cref="IServiceAssemblyBase" />
    internal sealed class ServiceAssemblyBaseWrapper : IServiceAssemblyBase
    {
        /// <summary>
        /// The service assembly base.
        /// </summary>
        private readonly ServiceAssemblyBase _serviceAssemblyBase;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceAssemblyBaseWrapper"/> class.
        /// </summary>
        /// <param name="serviceAssemblyBase">The service assembly base.</param>
        public ServiceAssemblyBaseWrapper(ServiceAssemblyBase serviceAssemblyBase)
        {
            _serviceAssemblyBase = serviceAssemblyBase;
            // Child wrappers are built once here, so replacing the wrapped object's service or
            // package afterwards is not reflected.
            this.Service = new ServiceInstanceWrapper(_serviceAssemblyBase.Service);
            this.ServicePackage = new ServicePackageWrapper(_serviceAssemblyBase.ServicePackage);
            this.ServiceTypeGuid = _serviceAssemblyBase.ServiceTypeGuid;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ServiceAssemblyBaseWrapper" /> is handled paging.
        /// </summary>
        /// <value>
        ///   <c>true</c> if "handled paging"; otherwise, <c>false</c>.
        /// </value>
        public bool HandledPaging
        {
            // Passes straight through so the broker and the platform see the same paging flag.
            get => _serviceAssemblyBase.HandledPaging;
            set => _serviceAssemblyBase.HandledPaging = value;
        }

        /// <summary>
        /// Gets or sets the service.
        /// </summary>
        /// <value>
        /// The service.
        /// </value>
        public IServiceInstance Service { get; set; }

        /// <summary>
        /// Gets or sets the service package.
        /// </summary>
        /// <value>
        /// The service package.
        /// </value>
        public IServicePackage ServicePackage { get; set; }

        /// <summary>
        /// Gets or sets the service type unique identifier.
        /// </summary>
        /// <value>
        /// The service type unique identifier.
        /// </value>
        public Guid ServiceTypeGuid { get; set; }
    }
}
