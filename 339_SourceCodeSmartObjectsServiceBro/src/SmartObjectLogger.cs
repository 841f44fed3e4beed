/*
 * Implements ISmartObjectLogger by writing ETW start, stop and send events for SmartObject
 * executions, result pages, service object executions and SmartObject batches. Each start method
 * creates a LoggingScope with a fresh activity id, writes its event through the nested EventSource
 * under that id, and returns the scope. The caller passes that scope to the matching stop or send
 * method, so both events carry the same activity id. Every event also records the broker's
 * environment guid, server id and session user, read when the event is written. Most methods then
 * call Cleanup to give the thread back its earlier activity id.
 */
using System;
using System.Diagnostics.Tracing;

namespace SourceCode.SmartObjects.ServiceBroker
{
    internal class SmartObjectLogger : ISmartObjectLogger
    {
        /// <summary>
        /// Resource base name given to the EventSource attribute below, where localized event text
        /// is looked up.
        /// </summary>
        private const string BrokerResource = "SourceCode.SmartObjects.ServiceBroker.BrokerResource";
        private const string SmartObjects = "SourceCode-SmartObjects";

        /// <summary>
        /// Read on every call, so each event carries the broker's environment, server and session
        /// user as they are at that moment.
        /// </summary>
        private Broker Broker { get; }

        public SmartObjectLogger(Broker broker)
        {
            Broker = broker;
        }

        ////##--SmartObject----------
        public SmartObjectLoggingScope ExecuteSmartObjectStart(Guid smartObjectId, string smartObjectName, string smartObjectMethodName, string smartObjectMethodExecutionType, bool isCustomSmartObject)
        {
            // The scope's constructor creates a new activity id and makes it the thread's current
            // one, saving the id the thread had before.
            var scope = new SmartObjectLoggingScope(smartObjectName, smartObjectMethodName);

            // The start event is written under scope.ActivityId, the id the later stop call will
            // also use.
            EtwLogger.ExecuteSmartObjectStart(Broker.EnvironmentGuid, Broker.CurrentServerId, Broker.SessionUser, smartObjectId, scope.SmartObjectName, scope.SmartObjectMethodName, smartObjectMethodExecutionType, isCustomSmartObject, scope.ActivityId);
            // Cleanup runs after the event. It first adopts any activity id the thread now
            // carries, then restores the id saved when the scope was created, so the caller's
            // thread context is left as it was. The returned scope keeps the id for the stop call.
            scope.Cleanup();
            return scope;
        }

        public void ExecuteSmartObjectStop(SmartObjectLoggingScope scope, int numberOfReturnProperties)
        {
            // Writes the stop event under the activity id kept in the scope since the start call,
            // which ties it to the matching start event.
            EtwLogger.ExecuteSmartObjectStop(Broker.EnvironmentGuid, Broker.CurrentServerId, Broker.SessionUser, numberOfReturnProperties, scope.ActivityId);
        }

        public void SmartObjectResultPageSend(SmartObjectLoggingScope scope, long payloadSize, int numberOfRecords)
        {
            EtwLogger.SmartObjectResultPageSend(Broker.EnvironmentGuid, Broker.CurrentServerId, Broker.SessionUser, payloadSize, numberOfRecords, scope.ActivityId);
            // When ETW is enabled, the wrapper has just made the scope's id current, so Cleanup
            // leaves the scope's id alone and only restores the saved thread id. The same scope
            // can therefore be used for several page sends.
            scope.Cleanup();
        }

        ////##--SmartObjectBatch-------------
        public ServiceObjectLoggingScope ExecuteServiceObjectStart(string serviceObjectName, string serviceTypeName, string serviceObjectMethodName, string serviceInstanceName, string serviceClassName)
        {
            // The scope keeps the service object and method names; the other arguments go straight
            // to the event.
            var scope = new ServiceObjectLoggingScope(serviceObjectName, serviceObjectMethodName);

            // serviceTypeName fills the slot the event names ServiceObjectMethodExecutionType, so
            // it is stored in that payload field.
            EtwLogger.ExecuteServiceObjectStart(Broker.EnvironmentGuid, Broker.CurrentServerId, Broker.SessionUser, scope.ServiceObjectName, serviceTypeName, scope.ServiceObjectMethodName, serviceInstanceName, serviceClassName, scope.ActivityId);
            scope.Cleanup();

            return scope;
        }

        public void ExecuteServiceObjectStop(ServiceObjectLoggingScope scope, int numberOfReturnProperties, int numberOfRecords)
        {
            EtwLogger.ExecuteServiceObjectStop(Broker.EnvironmentGuid, Broker.CurrentServerId, Broker.SessionUser, numberOfReturnProperties, numberOfRecords, scope.ActivityId);
            // Gives the thread back the activity id it had before the matching start call created
            // the scope.
            scope.Cleanup();
        }

        public SmartObjectBatchLoggingScope SmartObjectBatchStart(int numberOfSmartObjects)
        {
            // The scope records the batch size, which is then logged from the scope rather than
            // from the argument.
            var scope = new SmartObjectBatchLoggingScope(numberOfSmartObjects);

            EtwLogger.SmartObjectBatchStart(Broker.EnvironmentGuid, Broker.CurrentServerId, Broker.SessionUser, scope.NumberOfSmartObjects, scope.ActivityId);
            // Returns the thread to its earlier activity id while the scope keeps its own for
            // SmartObjectBatchStop.
            scope.Cleanup();
            return scope;
        }

        public void SmartObjectBatchStop(SmartObjectBatchLoggingScope scope)
        {
            // The stop event carries no count; the scope's activity id alone ties it to the batch
            // start.
            EtwLogger.SmartObjectBatchStop(Broker.EnvironmentGuid, Broker.CurrentServerId, Broker.SessionUser, scope.ActivityId);
            scope.Cleanup();
        }

        /// <summary>
        /// Name is the ETW provider name consumers subscribe to. LocalizationResources points
        /// EventSource at the BrokerResource resources for localized event text.
        /// </summary>
        [EventSource(Name = "SourceCode-SmartObjects", LocalizationResources = BrokerResource)]
        internal sealed class NestedETWSmartObjectLogger : EventSource
        {
            // Event IDs should not be changed to maintain backwards compatibility with inbox event consumers.
            private static class EventIds
            {
                /// <summary>
                /// Each constant appears both in an Event attribute and in the WriteEvent call of
                /// the same method, and EventSource requires the two to agree.
                /// </summary>
                public const int SmartObjectStart = 1;
                public const int SmartObjectStop = 2;
                public const int SmartObjectResultPageSend = 3;
                public const int ServiceObjectStart = 4;
                public const int ServiceObjectStop = 5;
                public const int SmartObjectBatchStart = 6;
                public const int SmartObjectBatchStop = 7;
            }

            /// <summary>
            /// The start and stop events of one operation share a task; for example,
            /// SmartObjectStart and SmartObjectStop both use ExecuteSmartObject. Together with the
            /// Start and Stop opcodes, this is how EventSource pairs them into one activity. The
            /// result-page send has a task of its own.
            /// </summary>
            public static class Tasks
            {
                // Use the nested class names as tasks in the event provider
                public const EventTask ExecuteSmartObject = (EventTask)1;
                public const EventTask SmartObjectResultPage = (EventTask)2;
                public const EventTask ExecuteServiceObject = (EventTask)3;
                public const EventTask SmartObjectBatch = (EventTask)4;
            }

            /// <summary>
            /// NonEvent keeps this public overload out of the event manifest. It takes the activity
            /// id as an extra argument that the payload does not carry.
            /// </summary>
            [NonEvent]
            public void ExecuteSmartObjectStart(Guid environmentId, int serverId, string requestedBy, Guid smartObjectId, string smartObjectName, string smartObjectMethodName, string smartObjectMethodExecutionType, bool isCustomSmartObject, Guid activityId)
            {
                // IsEnabled() is false while no listener or session has enabled this source. In
                // that case the thread's activity id is left untouched and nothing is written.
                if (IsEnabled())
                {
                    // Makes the scope's id the thread's current activity id, which EventSource
                    // stamps on the next event written; the thread keeps this id after the call.
                    SetCurrentThreadActivityId(activityId);
                    ExecuteSmartObjectStart(environmentId, serverId, requestedBy, smartObjectId, smartObjectName, smartObjectMethodName, smartObjectMethodExecutionType, isCustomSmartObject);
                }
            }

            /// <summary>
            /// The parameter names of this private method become the payload field names, and their
            /// order must match the arguments passed to WriteEvent. Recursive allows a start to
            /// nest inside another running start of the same task.
            /// </summary>
            [Event(EventIds.SmartObjectStart, Task = Tasks.ExecuteSmartObject, Opcode = EventOpcode.Start, Keywords = EventKeywords.None,
                Level = EventLevel.Informational, Channel = EventChannel.None, ActivityOptions = EventActivityOptions.Recursive)]
            private void ExecuteSmartObjectStart(Guid EnvironmentID, int ServerID, string RequestedBy, Guid SmartObjectID, string SmartObjectName, string SmartObjectMethodName, string SmartObjectMethodExecutionType, bool IsCustomSmartObject)
            {
                // Mixed argument types go through WriteEvent's object-array overload, in the same
                // order as the parameters.
                WriteEvent(EventIds.SmartObjectStart, EnvironmentID, ServerID, RequestedBy, SmartObjectID, SmartObjectName, SmartObjectMethodName, SmartObjectMethodExecutionType, IsCustomSmartObject);
            }

            /// <summary>
            /// Same pattern as the start wrapper: the stop event is written only when enabled,
            /// under the activity id carried over from the start.
            /// </summary>
            [NonEvent]
            public void ExecuteSmartObjectStop(Guid environmentId, int serverId, string requestedBy, int numberOfReturnProperties, Guid activityId)
            {
                if (IsEnabled())
                {
                    SetCurrentThreadActivityId(activityId);
                    ExecuteSmartObjectStop(environmentId, serverId, requestedBy, numberOfReturnProperties);
                }
            }

            /// <summary>
            /// Sharing Task ExecuteSmartObject with the start event, and using the Stop opcode,
            /// closes the activity the start opened.
            /// </summary>
            [Event(EventIds.SmartObjectStop, Task = Tasks.ExecuteSmartObject, Opcode = EventOpcode.Stop,
                Level = EventLevel.Informational, Channel = EventChannel.None, ActivityOptions = EventActivityOptions.Recursive)]
            private void ExecuteSmartObjectStop(Guid EnvironmentID, int ServerID, string RequestedBy, int NumberOfReturnProperties)
            {
                WriteEvent(EventIds.SmartObjectStop, EnvironmentID, ServerID, RequestedBy, NumberOfReturnProperties);
            }

            /// <summary>
            /// Each page send is logged under the SmartObject scope's activity id, so pages are
            /// tied to their execution.
            /// </summary>
            [NonEvent]
            public void SmartObjectResultPageSend(Guid environmentId, int serverId, string requestedBy, long payloadSize, int numberOfRecords, Guid activityId)
            {
                if (IsEnabled())
                {
                    SetCurrentThreadActivityId(activityId);
                    SmartObjectResultPageSend(environmentId, serverId, requestedBy, payloadSize, numberOfRecords);
                }
            }

            /// <summary>
            /// The Send opcode marks a point in time and opens no activity of its own.
            /// </summary>
            [Event(EventIds.SmartObjectResultPageSend, Task = Tasks.SmartObjectResultPage, Opcode = EventOpcode.Send,
                Level = EventLevel.Informational, Channel = EventChannel.None, ActivityOptions = EventActivityOptions.Recursive)]
            private void SmartObjectResultPageSend(Guid EnvironmentID, int ServerID, string RequestedBy, long PayloadSize, int NumberOfRecords)
            {
                WriteEvent(EventIds.SmartObjectResultPageSend, EnvironmentID, ServerID, RequestedBy, PayloadSize, NumberOfRecords);
            }

            /// <summary>
            /// The argument order here matches the private event method, not SmartObjectLogger's
            /// parameter order.
            /// </summary>
            [NonEvent]
            public void ExecuteServiceObjectStart(Guid environmentId, int serverId, string requestedBy, string serviceObjectName, string serviceObjectMethodExecutionType, string serviceObjectMethodName, string serviceInstanceName, string serviceClassName, Guid activityId)
            {
                if (IsEnabled())
                {
                    SetCurrentThreadActivityId(activityId);
                    ExecuteServiceObjectStart(environmentId, serverId, requestedBy, serviceObjectName, serviceObjectMethodExecutionType, serviceObjectMethodName, serviceInstanceName, serviceClassName);
                }
            }

            /// <summary>
            /// Shares task ExecuteServiceObject with ServiceObjectStop, so the two form one
            /// start/stop pair.
            /// </summary>
            [Event(EventIds.ServiceObjectStart, Task = Tasks.ExecuteServiceObject, Opcode = EventOpcode.Start,
                Level = EventLevel.Informational, Channel = EventChannel.None, ActivityOptions = EventActivityOptions.Recursive)]
            private void ExecuteServiceObjectStart(Guid EnvironmentID, int ServerID, string RequestedBy, string ServiceObjectName, string ServiceObjectMethodExecutionType, string ServiceObjectMethodName, string ServiceInstanceName, string ServiceClassName)
            {
                WriteEvent(EventIds.ServiceObjectStart, EnvironmentID, ServerID, RequestedBy, ServiceObjectName, ServiceObjectMethodExecutionType, ServiceObjectMethodName, ServiceInstanceName, ServiceClassName);
            }

            /// <summary>
            /// Logs both the number of return properties and the number of records for the finished
            /// service object call.
            /// </summary>
            [NonEvent]
            public void ExecuteServiceObjectStop(Guid environmentId, int serverId, string requestedBy, int numberOfReturnProperties, int numberOfRecords, Guid activityId)
            {
                if (IsEnabled())
                {
                    SetCurrentThreadActivityId(activityId);
                    ExecuteServiceObjectStop(environmentId, serverId, requestedBy, numberOfReturnProperties, numberOfRecords);
                }
            }

            [Event(EventIds.ServiceObjectStop, Task = Tasks.ExecuteServiceObject, Opcode = EventOpcode.Stop,
                Level = EventLevel.Informational, Channel = EventChannel.None, ActivityOptions = EventActivityOptions.Recursive)]
            private void ExecuteServiceObjectStop(Guid EnvironmentID, int ServerID, string RequestedBy, int NumberOfReturnProperties, int NumberOfRecords)
            {
                WriteEvent(EventIds.ServiceObjectStop, EnvironmentID, ServerID, RequestedBy, NumberOfReturnProperties, NumberOfRecords);
            }

            /// <summary>
            /// The batch start event records only the number of SmartObjects, besides the common
            /// environment, server and user fields.
            /// </summary>
            [NonEvent]
            public void SmartObjectBatchStart(Guid environmentId, int serverId, string requestedBy, int numberOfSmartObjects, Guid activityId)
            {
                if (IsEnabled())
                {
                    SetCurrentThreadActivityId(activityId);
                    SmartObjectBatchStart(environmentId, serverId, requestedBy, numberOfSmartObjects);
                }
            }

            [Event(EventIds.SmartObjectBatchStart, Task = Tasks.SmartObjectBatch, Opcode = EventOpcode.Start,
                Level = EventLevel.Informational, Channel = EventChannel.None, ActivityOptions = EventActivityOptions.Recursive)]
            private void SmartObjectBatchStart(Guid EnvironmentID, int ServerID, string RequestedBy, int NumberOfSmartObjects)
            {
                WriteEvent(EventIds.SmartObjectBatchStart, EnvironmentID, ServerID, RequestedBy, NumberOfSmartObjects);
            }

            /// <summary>
            /// Writes the batch stop event; besides the activity id, it carries only the common
            /// fields.
            /// </summary>
            [NonEvent]
            public void SmartObjectBatchStop(Guid environmentId, int serverId, string requestedBy, Guid activityId)
            {
                if (IsEnabled())
                {
                    SetCurrentThreadActivityId(activityId);
                    SmartObjectBatchStop(environmentId, serverId, requestedBy);
                }
            }

            /// <summary>
            /// Shares task SmartObjectBatch with the batch start event, which completes the pair.
            /// </summary>
            [Event(EventIds.SmartObjectBatchStop, Task = Tasks.SmartObjectBatch, Opcode = EventOpcode.Stop,
                Level = EventLevel.Informational, Channel = EventChannel.None, ActivityOptions = EventActivityOptions.Recursive)]
            private void SmartObjectBatchStop(Guid EnvironmentID, int ServerID, string RequestedBy)
            {
                WriteEvent(EventIds.SmartObjectBatchStop, EnvironmentID, ServerID, RequestedBy);
            }
        }

        /// <summary>
        /// One static instance is created when the type is first used, and every SmartObjectLogger
        /// writes through it, so all loggers share a single ETW provider object.
        /// </summary>
        internal static NestedETWSmartObjectLogger EtwLogger { get; } = new NestedETWSmartObjectLogger();
    }
}
