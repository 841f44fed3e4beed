using System;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces
{
    /// <summary>
    /// Provides an abstraction to the service instance configuration.
    /// </summary>
    public interface IServiceInstance
    {
        /// <summary>
        /// Gets the unique identifier associated with this instance.
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets additional data associated with the service.
        /// </summary>
        IMetadata MetaData { get; set; }

        /// <summary>
        /// Gets or sets the associated service objects for the service.
        /// </summary>
        IServiceObjects ServiceObjects { get; set; }

        /// <summary>
        /// Gets or sets the configuration for the service.
        /// </summary>
        IServiceConfiguration ServiceConfiguration { get; set; }
    }
}
