/*
 * Logging helpers called as extensions on a method-name string. They forward to
 * SmartObjectManagementServer's static logging under one fixed category. Start, complete and info
 * each pass a numeric message id, and errors pass the exception itself.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Extensions
{
    using System;

    static class LogExtensions
    {
        const string ServerConnectorService = "SmartObject Runtime.Management - ConnectorService";

        internal static void MethodStart(this string methodName)
        {
            SmartObjectManagementServer.LogMessage(ServerConnectorService,
                   methodName,
                   10530L,
                   $"{nameof(ConnectorService)}.{methodName} - Method Start");
        }

        internal static void MethodComplete(this string methodName)
        {
            SmartObjectManagementServer.LogMessage(ServerConnectorService,
                methodName,
                10531L,
                $"{nameof(ConnectorService)}.{methodName} - Method Completed");
        }

        /// <summary>
        /// Shares message id 10531 with MethodComplete and omits the ConnectorService prefix, so
        /// entries read like "DeployConnectorAsync() - text".
        /// </summary>
        internal static void MethodInfo(this string methodName, string message)
        {
            SmartObjectManagementServer.LogMessage(ServerConnectorService,
                methodName,
                10531L,
                $"{methodName} - {message}");
        }

        internal static void MethodError(this string methodName, Exception ex)
        {
            SmartObjectManagementServer.LogException(ex, methodName);
        }
    }
}
