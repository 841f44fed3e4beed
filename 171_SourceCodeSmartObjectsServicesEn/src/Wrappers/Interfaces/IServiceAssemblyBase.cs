using System;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces
{
    /// <summary>
    /// Base class for components shared by service endpoints.
    /// </summary>
    public interface IServiceAssemblyBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether indicate if paging is being handled by the Service Object.
        /// </summary>
        bool HandledPaging { get; set; }

        /// <summary>
        /// Gets the service instance.
        /// </summary>
        IServiceInstance Service { get; }

        /// <summary>
        /// Gets the service package.
        /// </summary>
        IServicePackage ServicePackage { get; }

        #endregion
    }
}
