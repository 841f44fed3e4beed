/*
 * Holds one load-balanced server's id, name, port, last update time and running flag. Consumers
 * see read-only getters, while internal setters let this assembly refresh the object in place.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Runtime
{
    class HostLoadBalancedServer : ILoadBalancedServer
    {
        #region Constructor(s)

        public HostLoadBalancedServer()
        {
        }

        #endregion Constructor(s)

        public int ServerId { get; internal set; }

        public string ServerName { get; internal set; }

        public ushort Port { get; internal set; }

        public DateTime LastUpdate { get; internal set; }

        public bool IsRunning { get; internal set; }
    }
}
