/*
 * Declares logging hooks around smart object runs, service object runs and batches of smart
 * objects. Each Start method returns a scope object, and the matching Stop method takes that scope
 * back. A caller must therefore keep the scope from the start call until the stop call.
 */
using System;

using SourceCode.Data.SmartObjectsClient;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.SmartObjects
{
    public interface ISmartObjectLogger
    {
        SourceCode.SmartObjects.ServiceBroker.SmartObjectLoggingScope ExecuteSmartObjectStart(Guid smartObjectId, string smartObjectName, string smartObjectMethodName, string smartObjectMethodExecutionType, bool isCustomSmartObject);
        void ExecuteSmartObjectStop(SourceCode.SmartObjects.ServiceBroker.SmartObjectLoggingScope scope, int numberOfReturnProperties);
        /// <summary>
        /// Takes the same scope type that ExecuteSmartObjectStart returns, so result pages are
        /// reported against a started smart object call.
        /// </summary>
        void SmartObjectResultPageSend(SourceCode.SmartObjects.ServiceBroker.SmartObjectLoggingScope scope, long payloadSize, int numberOfRecords);
        SourceCode.SmartObjects.ServiceBroker.ServiceObjectLoggingScope ExecuteServiceObjectStart(string serviceObjectName, string serviceTypeName, string serviceObjectMethodName, string serviceInstanceName, string serviceClassName);
        void ExecuteServiceObjectStop(SourceCode.SmartObjects.ServiceBroker.ServiceObjectLoggingScope scope, int numberOfReturnProperties, int numberOfRecords);
        SourceCode.SmartObjects.ServiceBroker.SmartObjectBatchLoggingScope SmartObjectBatchStart(int numberOfSmartObjects);
        void SmartObjectBatchStop(SourceCode.SmartObjects.ServiceBroker.SmartObjectBatchLoggingScope scope);
    }
}
