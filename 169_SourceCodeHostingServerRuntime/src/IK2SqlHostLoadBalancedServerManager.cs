using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.Hosting.Server.Runtime
{
    /// <summary>
    /// Interface for the HostLoadBalancedServerManager data access.
    /// </summary>
    public interface IK2SqlHostLoadBalancedServerManager
    {
        /// <summary>
        /// Poll for updates
        /// </summary>
        IDataReader Poll(int serverId, string hostName, Guid environmentId, bool startup, IEnumerable<int> serverDownIds);

        /// <summary>
        /// Deletes the message.
        /// </summary>
        void DeleteMessage(int messageId);

        /// <summary>
        /// Write Message
        /// </summary>
        void WriteMessage(int serverId, DateTime effectiveDate, byte[] message, int priority, bool persisted, bool encrypted);

        /// <summary>
        /// Marks the current server as stopped.
        /// </summary>
        void Stop();
    }
}
