namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Interface to allow an instance of IHostableService to be notified of when a server is started and available for load balancing.
    /// The IHostableService instance is created when the server is first started.
    /// </summary>
    public interface ISupportLoadBalancedEvents
    {
        /// <summary>
        /// Call when the server is shutdown.
        /// </summary>
        /// <param name="server">The server instance.</param>
        void OnServerShutdown(ILoadBalancedServer server);

        /// <summary>
        /// Called when the server is running but not available in the load-balancing sense
        /// (eg. a service is still busy starting).
        /// </summary>
        /// <param name="server"></param>
        /// <remarks>Neither of the OnServerStarted or OnServerRunning methods will be called for the same server instance</remarks>
        void OnServerRunning(ILoadBalancedServer server);

        /// <summary>
        /// Called when the server has started and is open to load-balancing requests.
        /// </summary>
        /// <param name="server">The loadbalanced server instance</param>
        /// <remarks>Neither of the OnServerStarted or OnServerRunning methods will be called for the same server instance</remarks>
        void OnServerStarted(ILoadBalancedServer server);

    }
}
