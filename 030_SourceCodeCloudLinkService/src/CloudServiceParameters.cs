using System;

namespace SourceCode.CloudLinkService
{
    /// <summary>
    /// Description of a cloud service parameters.
    /// </summary>
    [Flags]
    public enum CloudServiceParameters
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Should not be started on multiple HostServers, but requires load balancing monitor service.
        /// </summary>
        ClusterSingleton = 1
    }
}
