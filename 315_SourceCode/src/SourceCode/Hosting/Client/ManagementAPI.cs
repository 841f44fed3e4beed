namespace SourceCode.Hosting.Client
{
    /// <summary>
    /// Client proxy for the host server's management service (SourceCode.Hosting.Servers.Management).
    /// </summary>
    public class ManagementAPI : BaseAPI.BaseAPI
    {
        /// <summary>
        /// The type names of the servers the host server hosts.
        /// </summary>
        public string[] ListHostedServers()
        {
            return (string[])this.RemoteSessionCall("SourceCode.Hosting.Servers.Management", "ListHostedServers", null);
        }

        /// <summary>
        /// The .NET Framework version the host server runs on.
        /// </summary>
        public System.Version GetServerFrameworkVersion()
        {
            return (System.Version)this.RemoteSessionCall("SourceCode.Hosting.Servers.Management", "GetServerFrameworkVersion", null);
        }
    }
}
