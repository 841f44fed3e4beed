/*
 * Sends notifications through a load-balanced server manager so that other nodes' management
 * servers learn of a changed service type, a changed service instance, or a request to clear the
 * cache. Each helper first rejects a null manager. It then broadcasts a named notification with
 * its arguments and a matching type array, stamped with the current local time.
 */
using SourceCode.Hosting.Server.Interfaces;
using System;

namespace SourceCode.SmartObjects.Runtime
{
    internal static class NetworkLoadBalancedTools
    {
        /// <summary>
        /// The target type name that every broadcast in this class is addressed to.
        /// </summary>
        private const string Type = "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer";

        internal static void BroadcastServiceTypeChanged(ILoadBalancedServerManager nlbManager, Guid serviceTypeGuid, ChangeAction action)
        {
            if (nlbManager == null)
                throw new ArgumentException("nlbManager");

            // The type array has one entry per argument, in the same order as the argument array.
            nlbManager.BroadcastMessage(Type, "NotifyServiceTypeChanged", new object[] { serviceTypeGuid, action }, new Type[] { typeof(Guid), typeof(ChangeAction) }, DateTime.Now, 0, false);
        }

        internal static void BroadcastServiceInstanceChanged(ILoadBalancedServerManager nlbManager, Guid serviceInstanceGuid, ChangeAction action)
        {
            if (nlbManager == null)
                throw new ArgumentException("nlbManager");

            nlbManager.BroadcastMessage(Type, "NotifyServiceInstanceChanged", new object[] { serviceInstanceGuid, action }, new Type[] { typeof(Guid), typeof(ChangeAction) }, DateTime.Now, 0, false);
        }

        internal static void BroadcastClearCache(ILoadBalancedServerManager nlbManager)
        {
            if (nlbManager == null)
                throw new ArgumentException("nlbManager");

            // This notification carries no arguments, so both arrays are empty.
            nlbManager.BroadcastMessage(Type, "NotifyClearCache", new object[] { }, new Type[] { }, DateTime.Now, 0, false);
        }
    }
}
