using System;
using SourceCode.Licensing;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Defines a hosting environment for this particular server.
    /// Used to ensure that the same framework is loaded on any given server.
    /// </summary>
    public interface IHostEnvironment
    {

        /// <summary>
        /// Gets the unique environment id.
        /// </summary>
        int ID { get; }

        /// <summary>
        /// Gets the name of this environment.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the unique environment guid.
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// Gets the licensed product of this environment.
        /// </summary>
        LicenseProduct Product { get; }

        /// <summary>
        /// Gets the product version of this environment.
        /// </summary>
        string ProductVersion { get; }
    }
}
