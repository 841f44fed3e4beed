using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage
{
    /// <summary>
    /// Factory to create IServicePackage wrapper.
    /// </summary>
    public interface IServicePackageWrapperFactory
    {
        /// <summary>
        /// Create IServicePackage wrapper.
        /// </summary>
        /// <returns>The <see cref="IServicePackage"/>.</returns>
        IServicePackage Create();
    }
}
