using System;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Describes the context of the server.
    /// </summary>
    public interface IServerContext : IServiceProvider
    {
        /// <summary>
        /// Server name as seen through network load balancing.
        /// </summary>
        string NLBServerName { get; }
    }

    /// <summary>
    /// Describes the server and its environment.
    /// </summary>
    public interface IServerInfo
    {
        TimeZoneInfo TimeZoneInfo { get; }

        /// <summary>
        /// Identifies the server environment.
        /// </summary>
        Guid EnvironmentGuid { get; }

        string Product { get; }

        string ProductVersion { get; }
    }

    /// <summary>
    /// Processes marshaled messages on the server.
    /// </summary>
    public interface IServerMarshalingService
    {
        /// <summary>
        /// Handles one marshaled message for the session named by the cookie and returns the
        /// response header and packet through the out parameters.
        /// </summary>
        bool ProcessMessage(string sessionCookie, byte[] headerData, byte[] packetData, out byte[] responseHeaderData, out byte[] responsePacketData);
    }
}
