namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using Interfaces;
    using ServiceSDK.Objects;

    /// <summary>
    /// Factory class for service package wrapper <see cref="ServicePackageWrapper"/>
    /// This class should be used to avoid constructor call.
    /// Example: might be used during dependency injection to load this class and create new instance
    /// <see cref="Utilities.ContainerHelper"/>
    /// </summary>
    /// <seealso cref="IServicePackageWrapperFactory" />
    /// <remarks>Do not add constructor to wrapper class as will be used in SimpleInjector Register method in containerHelpers.</remarks>
    internal class ServicePackageWrapperFactory : IServicePackageWrapperFactory
    {
        /// <summary>
        /// Creates a new instance of <see cref="IServicePackage"/>
        /// </summary>
        /// <returns>A new <see cref="IServicePackage"/> instance.</returns>
        public IServicePackage Create() => new ServicePackageWrapper(new ServicePackage());

        /// <summary>
        /// Creates a new instance of <see cref="IServicePackage"/>
        /// </summary>
        /// <param name="servicePackage">The service package wrapped by <see cref="IServicePackage"/> instance returned from the method.</param>
        /// <returns>
        /// A new instance of <see cref="IServicePackage"/> wrapping <paramref name="servicePackage"/>.
        /// </returns>
        public IServicePackage Create(ServicePackage servicePackage) => new ServicePackageWrapper(servicePackage);
    }
}
