namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    using System;
    using SourceCode.SmartObjects.Services.K2Management.Attributes;

    /// <summary>
    /// Extensions to the <see cref="SourceCode.SmartObjects.Services.K2Management.Attributes.BrokerType"/> enumeration.
    /// </summary>
    internal static class BrokerTypeExtensions
    {
        /// <summary>
        /// Gets the service object name prefix based on the <paramref name="brokerType"/>.
        /// </summary>
        /// <param name="brokerType">The <see cref="BrokerType"/>.</param>
        /// <returns>"Workspace-WorkspaceSite_" or "Workspace-ManagementSite_".</returns>
        internal static string GetDescribePrefix(this BrokerType brokerType)
        {
            // Only the Workspace and Management broker types are supported; any other value throws
            // ArgumentException.
            switch (brokerType)
            {
                case BrokerType.Workspace:
                    return "Workspace-WorkspaceSite_";

                case BrokerType.Management:
                    return "Workspace-ManagementSite_";

                default:
                    // The parameter name is passed as the message argument here, not as paramName.
                    throw new ArgumentException(nameof(brokerType));
            }
        }

        /// <summary>
        /// Gets the schema based on the <paramref name="brokerType"/>.
        /// </summary>
        /// <param name="brokerType">The <see cref="BrokerType"/>.</param>
        /// <returns>Always "Workspace".</returns>
        internal static string GetSchema(this BrokerType brokerType)
        {
            // Both supported broker types share the "Workspace" schema; other values throw.
            switch (brokerType)
            {
                case BrokerType.Workspace:
                case BrokerType.Management:
                    return "Workspace";

                default:
                    throw new ArgumentException(nameof(brokerType));
            }
        }

        /// <summary>
        /// Gets the service object name prefix based on the <paramref name="brokerType"/>.
        /// </summary>
        /// <param name="brokerType">The <see cref="BrokerType"/>.</param>
        /// <returns>"WorkspaceSite_" or "ManagementSite_".</returns>
        internal static string GetObjectPrefix(this BrokerType brokerType)
        {
            // The object prefix matches the describe prefix without the "Workspace-" part.
            switch (brokerType)
            {
                case BrokerType.Workspace:
                    return "WorkspaceSite_";

                case BrokerType.Management:
                    return "ManagementSite_";

                default:
                    throw new ArgumentException(nameof(brokerType));
            }
        }
    }
}
