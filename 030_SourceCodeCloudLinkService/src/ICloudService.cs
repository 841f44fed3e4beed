using System.Threading;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.CloudLinkService
{
    /// <summary>
    /// Interface for cloud service
    /// </summary>
    public interface ICloudService
    {
        /// <summary>
        /// Should start the implemented service on multiple HostServers.
        /// Should not be started on multiple HostServers, but requires load balancing monitor service.
        /// </summary>
        CloudServiceParameters CloudServiceParameters
        {
            // ClusterSingleton means one server at a time, under monitor control. Without it, the
            // service starts on every server with no cancellation.
            get;
        }

        /// <summary>
        /// Initializes the service.
        /// </summary>
        /// <param name="serviceMarshalling">The <see cref="IServiceMarshalling" /> instance that provides access to common services.</param>
        /// <param name="serverMarshalling">The <see cref="IServerMarshaling" /> instance that provides access to appliance specific functionality.</param>
        void Initialize(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling);

        /// <summary>
        /// Starts the service.
        /// </summary>
        void Start(CancellationToken cancellationToken);
    }
}
