/*
 * Looks up load-balanced servers by id or by name and port, registers items for load-balanced
 * events under a uint cookie that unregistering needs, and broadcasts messages naming a type,
 * method and typed parameters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SourceCode.Hosting.Server.Interfaces
{
    public interface ILoadBalancedServerManager
    {
        int CurrentServerId { get; }
        bool IsLoadBalanced { get; }
        string NLBHostName { get; }
        ICollection<ILoadBalancedServer> GetLoadBalancedServers();
        ILoadBalancedServer GetLoadBalancedServerByName(string name, ushort port);
        ILoadBalancedServer GetLoadBalancedServerById(int id);
        IHostEnvironment Environment { get; }
        uint RegisterForLoadBalancedEvents(ISupportLoadBalancedEvents item);
        void UnregisterFromLoadBalancedEvents(uint cookie);
        /// <summary>
        /// The bool parameters are marshalled as one-byte values for unmanaged callers; the shorter
        /// overload differs only by lacking the encrypt flag.
        /// </summary>
        void BroadcastMessage(string typeName, string methodName, object[] parameters, Type[] paramTypes, DateTime effectiveDate, int priority, [MarshalAs(UnmanagedType.U1)] bool persisted, [MarshalAs(UnmanagedType.U1)] bool encrypt);
        void BroadcastMessage(string typeName, string methodName, object[] parameters, Type[] paramTypes, DateTime effectiveDate, int priority, [MarshalAs(UnmanagedType.U1)] bool persisted);
    }
}
