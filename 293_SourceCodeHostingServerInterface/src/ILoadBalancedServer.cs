/*
 * Read-only state of one load-balanced server: id, name, port, running flag, last update.
 */
using System;

namespace SourceCode.Hosting.Server.Interfaces
{
    public interface ILoadBalancedServer
    {
        bool IsRunning { get; }
        DateTime LastUpdate { get; }
        ushort Port { get; }
        int ServerId { get; }
        string ServerName { get; }
    }
}
