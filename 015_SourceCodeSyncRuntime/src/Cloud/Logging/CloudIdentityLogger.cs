/*
 * Writes structured trace events for the operations of a sync runtime through the .NET EventSource
 * mechanism. Callers use the singleton Default through ICloudIdentityLogger. Its methods reduce
 * their arguments to plain values: an exception becomes its type name and message, an enum becomes
 * a byte, a TimeSpan becomes ticks, and a response object becomes two strings. They then forward
 * these to the matching method of the nested CloudIdentityEventSource singleton Log, which writes
 * an event only when a listener has enabled the source. The events come in Start, error and Stop
 * groups per operation. Each group shares a Task and a keyword, so listeners can filter by level
 * and keyword and pair starts with stops.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using SourceCode.Powershell.GatewayMicro.Net.Badger;
using SourceCode.Sync.Runtime.Cloud.Configuration;
using SourceCode.Sync.Runtime.Cloud.Interfaces;

namespace SourceCode.Sync.Runtime.Cloud.Logging
{
    /// <summary>
    /// Adapter between the ICloudIdentityLogger contract and the event source. It holds no fields,
    /// so every call goes straight to CloudIdentityEventSource.Log with values converted to types
    /// that WriteEvent can serialize.
    /// </summary>
    internal sealed class CloudIdentityLogger : ICloudIdentityLogger
    {
        /// <summary>
        /// Shared instance. Together with the private constructor below, it is the only instance
        /// code outside this class can reach.
        /// </summary>
        internal static readonly CloudIdentityLogger Default = new CloudIdentityLogger();

        /// <summary>
        /// Private, so no further instances can be created.
        /// </summary>
        private CloudIdentityLogger() { }

        /// <summary>
        /// Writes event 4, the Start of the Execute task under the Broker keyword, at Verbose
        /// level. A listener enabled only up to Informational will not see it. ExecuteStop closes
        /// the group, with ExecuteError in between when the operation fails.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ExecuteStart(Guid environmentId, string serviceName) =>
            CloudIdentityEventSource.Log.ExecuteStart(environmentId, serviceName);

        /// <summary>
        /// Writes event 6, the Stop matching ExecuteStart. It carries only the environment id, so a
        /// listener pairs it with its start by that id and by the shared Execute task.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ExecuteStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.ExecuteStop(environmentId);

        /// <summary>
        /// Reduces the exception to e.GetType().Name and e.Message, then writes Error-level event
        /// 5. The name is short, so an InvalidOperationException is logged as
        /// InvalidOperationException without its namespace. The stack trace and inner exceptions
        /// are not recorded. A null e throws NullReferenceException before anything is written.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ExecuteError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.ExecuteInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// Writes event 9 under GatewayClient, closing the GetSyncAudit group that
        /// GetSyncAuditStart opens.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetSyncAuditStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.GetSyncAuditStop(environmentId);

        /// <summary>
        /// Flattens the exception the same way as ExecuteError, but writes event 8 under the
        /// GetSyncAudit task, so the failure groups with that operation rather than with Execute.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetSyncAuditError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.GetSyncAuditInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// ProviderType is cast to byte, so event 7 carries the enum's numeric value, not its name.
        /// Anyone reading the trace needs the enum definition to interpret the field.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetSyncAuditStart(Guid environmentId, string providerName, ProviderType providerType) =>
            CloudIdentityEventSource.Log.GetSyncAuditStart(environmentId, providerName, (byte)providerType);

        /// <summary>
        /// Writes the exception's short type name and message as Error-level event 11 in the
        /// StartProviderSync task.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void StartProviderSyncError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.StartProviderSyncInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// Writes Verbose event 10 with the provider name and the provider type as a byte.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void StartProviderSyncStart(Guid environmentId, string providerName, ProviderType providerType) =>
            CloudIdentityEventSource.Log.StartProviderSyncStart(environmentId, providerName, (byte)providerType);

        /// <summary>
        /// Writes event 12, the Stop paired with event 10.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void StartProviderSyncStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.StartProviderSyncStop(environmentId);

        /// <summary>
        /// Writes Error event 14 with the exception's short type name and message.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureSharePointOnlineProviderError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.ConfigureSharePointOnlineProviderInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// Forwards all five values unchanged as event 13. The payload follows the order of the
        /// event source method's parameters: environment id, provider name, site url, tenant Guid,
        /// resource id.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureSharePointOnlineProviderStart(Guid environmentId, string providerName, string siteUrl, Guid sharePointTenantId, string sharePointResourceId) =>
            CloudIdentityEventSource.Log.ConfigureSharePointOnlineProviderStart(environmentId, providerName, siteUrl, sharePointTenantId, sharePointResourceId);

        /// <summary>
        /// Writes event 15, ending the group that event 13 starts.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureSharePointOnlineProviderStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.ConfigureSharePointOnlineProviderStop(environmentId);

        /// <summary>
        /// Writes Error event 23 for the ConfigureProviderSchedule task.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureProviderScheduleError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.ConfigureProviderScheduleInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// The period is logged as TimeSpan.Ticks, in 100-nanosecond units. For example, a
        /// 15-minute period becomes 15 × 60 × 10,000,000 = 9,000,000,000. The enabled flag and the
        /// provider type byte follow it in event 22.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureProviderScheduleStart(Guid environmentId, string providerName, TimeSpan period, bool enabled, ProviderType providerType) =>
            CloudIdentityEventSource.Log.ConfigureProviderScheduleStart(environmentId, providerName, period.Ticks, enabled, (byte)providerType);

        /// <summary>
        /// Writes event 24 to close the schedule configuration group.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureProviderScheduleStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.ConfigureProviderScheduleStop(environmentId);

        /// <summary>
        /// Writes Error event 20 for the ConfigureProviderDatabase task.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureProviderDatabaseError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.ConfigureProviderDatabaseInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// Accepts a password but does not pass it on. Event 19 carries only the provider, server,
        /// database and user names plus the provider type byte, so the password value never reaches
        /// the event stream or any listener.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureProviderDatabaseStart(Guid environmentId, string providerName, string serverName, string databaseName, string userName, string password, ProviderType providerType) =>
            CloudIdentityEventSource.Log.ConfigureProviderDatabaseStart(environmentId, providerName, serverName, databaseName, userName, (byte)providerType);

        /// <summary>
        /// Writes event 21, the Stop for the database configuration group.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureProviderDatabaseStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.ConfigureProviderDatabaseStop(environmentId);

        /// <summary>
        /// Writes Error event 17 with the exception's short type name and message.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureAzureAdProviderError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.ConfigureAzureAdProviderInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// Writes event 16 with the provider name and the tenant Guid, both next to the environment
        /// id.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureAzureAdProviderStart(Guid environmentId, string providerName, Guid tenantId) =>
            CloudIdentityEventSource.Log.ConfigureAzureAdProviderStart(environmentId, providerName, tenantId);

        /// <summary>
        /// Writes event 18, ending the group started by event 16.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ConfigureAzureAdProviderStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.ConfigureAzureAdProviderStop(environmentId);

        /// <summary>
        /// Writes Error event 26 for the ListProviderConfiguration task.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ListProviderConfigurationError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.ListProviderConfigurationInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// Writes event 25. It takes only the environment id because listing has no
        /// provider-specific input.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ListProviderConfigurationStart(Guid environmentId) =>
            CloudIdentityEventSource.Log.ListProviderConfigurationStart(environmentId);

        /// <summary>
        /// Writes event 27, closing the listing group.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void ListProviderConfigurationStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.ListProviderConfigurationStop(environmentId);

        /// <summary>
        /// Writes event 28 with the provider name being looked up.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetSpoProviderConfigStart(Guid environmentId, string providerName) =>
            CloudIdentityEventSource.Log.GetSpoProviderConfigStart(environmentId, providerName);

        /// <summary>
        /// Writes Error event 29 with the exception's short type name and message.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetSpoProviderConfigError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.GetSpoProviderConfigInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// Writes event 30, the Stop for event 28.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetSpoProviderConfigStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.GetSpoProviderConfigStop(environmentId);

        /// <summary>
        /// Writes event 31 with the provider name being looked up.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetAadProviderConfigStart(Guid environmentId, string providerName) =>
            CloudIdentityEventSource.Log.GetAadProviderConfigStart(environmentId, providerName);

        /// <summary>
        /// Writes Error event 32 with the exception's short type name and message.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetAadProviderConfigError(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.GetAadProviderConfigInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// Writes event 33, the Stop for event 31.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetAadProviderConfigStop(Guid environmentId) =>
            CloudIdentityEventSource.Log.GetAadProviderConfigStop(environmentId);

        /// <summary>
        /// Writes event 34 under the Init keyword rather than GatewayClient. A listener can
        /// therefore follow initialization alone by enabling keyword mask 0x4.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void InitStart(Guid environmentId) =>
            CloudIdentityEventSource.Log.InitStart(environmentId);

        /// <summary>
        /// Although it is named Failed, it reduces the exception the same way as the Error methods
        /// and writes Error-level event 35.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void InitFailed(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.InitInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// Writes event 36. The badgerLinkStatus flag is written as a boolean field, so the Stop of
        /// initialization records that outcome next to the environment id.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void InitStop(Guid environmentId, bool badgerLinkStatus) =>
            CloudIdentityEventSource.Log.InitStop(environmentId, badgerLinkStatus);

        /// <summary>
        /// The version argument becomes the apiVersion field of event 37 under the Config keyword.
        /// The uri, version and thumbprint strings are written unchanged.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetPearlConfigStart(Guid environmentId, string uriString, string version, string thumbprint) =>
            CloudIdentityEventSource.Log.GetPearlConfigStart(environmentId, uriString, version, thumbprint);

        /// <summary>
        /// Overload for failures that arrive as text rather than as an exception. It writes the
        /// literal fully qualified "System.Exception" as errorType, while the Exception overload
        /// below writes the short GetType().Name, such as "Exception". A consumer grouping event 38
        /// by errorType therefore sees both spellings.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetPearlConfigFailed(Guid environmentId, string error) =>
            CloudIdentityEventSource.Log.GetPearlConfigInfo(environmentId, "System.Exception", error);

        /// <summary>
        /// Exception overload: writes the short type name and message into Error event 38.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetPearlConfigFailed(Guid environmentId, Exception e) =>
            CloudIdentityEventSource.Log.GetPearlConfigInfo(environmentId, e.GetType().Name, e.Message);

        /// <summary>
        /// The null-conditional access plus ?? turns a null response, or a null BadgerUrl or
        /// BadgerApiVersion, into an empty string, so event 39 always receives two non-null
        /// strings. An empty field in the trace cannot tell a missing response from an empty value.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Azure Analytics for Azure Function needs this")]
        public void GetPearlConfigStop(Guid environmentId, ConfigurationResponse response) =>
            CloudIdentityEventSource.Log.GetPearlConfigStop(environmentId, response?.BadgerUrl ?? "", response?.BadgerApiVersion ?? "");

        /// <summary>
        /// The name in the attribute below is what listeners subscribe to, directly or through the
        /// Guid derived from it, so renaming it detaches existing listeners. LocalizationResources
        /// names the resource set EventSource reads for event text. Every event method follows one
        /// pattern: the id in its [Event] attribute equals the id passed to WriteEvent, and its
        /// parameters match the WriteEvent arguments in order and type. EventSource relies on both
        /// to describe and decode the payload.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "defined default")]
        [EventSource(Name = "SourceCode-Sync-Runtime", LocalizationResources = "SourceCode.Sync.Runtime.Properties.Resources")]
        internal sealed class CloudIdentityEventSource : EventSource
        {
            /// <summary>
            /// The single instance. An EventSource registers itself when constructed, so two
            /// sources with the same name in one process would clash; the private constructor
            /// prevents that.
            /// </summary>
            internal static readonly CloudIdentityEventSource Log = new CloudIdentityEventSource();

            private CloudIdentityEventSource() { }

            /// <summary>
            /// The opcode is Info but the level is Error. A listener enabled at Error level
            /// receives this event but not the Verbose Start and Stop events of the same task.
            /// </summary>
            [Event(5, Level = EventLevel.Error, Keywords = Keywords.Broker, Opcode = EventOpcode.Info, Task = Tasks.Execute)]
            internal void ExecuteInfo(Guid environmentId, string errorType, string errorMessage)
            {
                // IsEnabled() with no arguments is true when any listener has enabled this source.
                // Checking it first skips the WriteEvent call entirely. No WriteEvent overload
                // takes a Guid, so every call here goes through params object[], which allocates
                // an array and boxes each value.
                if (this.IsEnabled())
                {
                    WriteEvent(5, environmentId, errorType, errorMessage);
                }
            }

            /// <summary>
            /// Verbose is level 5, the most detailed. A listener must enable Verbose to get Start
            /// and Stop events, while enabling Informational (4) passes only the Error (2) events.
            /// </summary>
            [Event(4, Level = EventLevel.Verbose, Keywords = Keywords.Broker, Opcode = EventOpcode.Start, Task = Tasks.Execute)]
            internal void ExecuteStart(Guid environmentId, string serviceName)
            {
                if (this.IsEnabled())
                {
                    // The payload is environment id then service name, the same order as the
                    // parameters.
                    WriteEvent(4, environmentId, serviceName);
                }
            }

            [Event(6, Level = EventLevel.Verbose, Keywords = Keywords.Broker, Opcode = EventOpcode.Stop, Task = Tasks.Execute)]
            internal void ExecuteStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(6, environmentId);
                }
            }

            /// <summary>
            /// Error event for the GetSyncAudit task. The ids of this group run 7, 8, 9 for Start,
            /// Info and Stop.
            /// </summary>
            [Event(8, Level = EventLevel.Error, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Info, Task = Tasks.GetSyncAudit)]
            internal void GetSyncAuditInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(8, environmentId, errorType, errorMessage);
                }
            }

            /// <summary>
            /// providerType arrives as a byte already cast by the logger, and is written as an
            /// 8-bit unsigned field.
            /// </summary>
            [Event(7, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Start, Task = Tasks.GetSyncAudit)]
            internal void GetSyncAuditStart(Guid environmentId, string providerName, byte providerType)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(7, environmentId, providerName, providerType);
                }
            }

            [Event(9, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Stop, Task = Tasks.GetSyncAudit)]
            internal void GetSyncAuditStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(9, environmentId);
                }
            }

            /// <summary>
            /// This group also runs Start, Info, Stop as 10, 11, 12, though the Info method is
            /// declared first. EventSource identifies events by the id in the attribute, not by
            /// declaration order.
            /// </summary>
            [Event(11, Level = EventLevel.Error, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Info, Task = Tasks.StartProviderSync)]
            internal void StartProviderSyncInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(11, environmentId, errorType, errorMessage);
                }
            }

            [Event(10, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Start, Task = Tasks.StartProviderSync)]
            internal void StartProviderSyncStart(Guid environmentId, string providerName, byte providerType)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(10, environmentId, providerName, providerType);
                }
            }

            [Event(12, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Stop, Task = Tasks.StartProviderSync)]
            internal void StartProviderSyncStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(12, environmentId);
                }
            }

            /// <summary>
            /// Error event 14 with the same errorType and errorMessage pair used by every Info
            /// event in this class.
            /// </summary>
            [Event(14, Level = EventLevel.Error, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Info, Task = Tasks.ConfigureSharePointOnlineProvider)]
            internal void ConfigureSharePointOnlineProviderInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(14, environmentId, errorType, errorMessage);
                }
            }

            /// <summary>
            /// Six payload fields: two Guids and three strings after the environment id, in the
            /// order WriteEvent receives them.
            /// </summary>
            [Event(13, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Start, Task = Tasks.ConfigureSharePointOnlineProvider)]
            internal void ConfigureSharePointOnlineProviderStart(Guid environmentId, string providerName, string siteUrl, Guid sharePointTenantId, string sharePointResourceId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(13, environmentId, providerName, siteUrl, sharePointTenantId, sharePointResourceId);
                }
            }

            [Event(15, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Stop, Task = Tasks.ConfigureSharePointOnlineProvider)]
            internal void ConfigureSharePointOnlineProviderStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(15, environmentId);
                }
            }

            /// <summary>
            /// The schedule group uses ids 22 to 24, and the database group, declared later, uses
            /// 19 to 21. Ids follow no declaration or task order, and consumers decode events by
            /// id, so existing ids need to stay fixed.
            /// </summary>
            [Event(23, Level = EventLevel.Error, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Info, Task = Tasks.ConfigureProviderSchedule)]
            internal void ConfigureProviderScheduleInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(23, environmentId, errorType, errorMessage);
                }
            }

            /// <summary>
            /// ticks is the long from TimeSpan.Ticks. The payload order is name, ticks, enabled,
            /// type, matching the WriteEvent call.
            /// </summary>
            [Event(22, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Start, Task = Tasks.ConfigureProviderSchedule)]
            internal void ConfigureProviderScheduleStart(Guid environmentId, string providerName, long ticks, bool enabled, byte providerType)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(22, environmentId, providerName, ticks, enabled, providerType);
                }
            }

            [Event(24, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Stop, Task = Tasks.ConfigureProviderSchedule)]
            internal void ConfigureProviderScheduleStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(24, environmentId);
                }
            }

            [Event(20, Level = EventLevel.Error, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Info, Task = Tasks.ConfigureProviderDatabase)]
            internal void ConfigureProviderDatabaseInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(20, environmentId, errorType, errorMessage);
                }
            }

            /// <summary>
            /// The payload has no password field; the logger drops that value before calling here.
            /// </summary>
            [Event(19, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Start, Task = Tasks.ConfigureProviderDatabase)]
            internal void ConfigureProviderDatabaseStart(Guid environmentId, string providerName, string serverName, string databaseName, string userName, byte providerType)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(19, environmentId, providerName, serverName, databaseName, userName, providerType);
                }
            }

            [Event(21, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Stop, Task = Tasks.ConfigureProviderDatabase)]
            internal void ConfigureProviderDatabaseStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(21, environmentId);
                }
            }

            /// <summary>
            /// Error event 17 for the ConfigureAzureAdProvider task, which has task value 32.
            /// </summary>
            [Event(17, Level = EventLevel.Error, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Info, Task = Tasks.ConfigureAzureAdProvider)]
            internal void ConfigureAzureAdProviderInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(17, environmentId, errorType, errorMessage);
                }
            }

            /// <summary>
            /// tenantId is logged as a Guid field, alongside the environment Guid.
            /// </summary>
            [Event(16, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Start, Task = Tasks.ConfigureAzureAdProvider)]
            internal void ConfigureAzureAdProviderStart(Guid environmentId, string providerName, Guid tenantId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(16, environmentId, providerName, tenantId);
                }
            }

            [Event(18, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Stop, Task = Tasks.ConfigureAzureAdProvider)]
            internal void ConfigureAzureAdProviderStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(18, environmentId);
                }
            }

            /// <summary>
            /// Error event 26. ListProviderConfiguration carries no provider name in any of its
            /// three events.
            /// </summary>
            [Event(26, Level = EventLevel.Error, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Info, Task = Tasks.ListProviderConfiguration)]
            internal void ListProviderConfigurationInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(26, environmentId, errorType, errorMessage);
                }
            }

            [Event(25, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Start, Task = Tasks.ListProviderConfiguration)]
            internal void ListProviderConfigurationStart(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(25, environmentId);
                }
            }

            [Event(27, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Stop, Task = Tasks.ListProviderConfiguration)]
            internal void ListProviderConfigurationStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(27, environmentId);
                }
            }

            /// <summary>
            /// In this group and the next, the Start method comes first both in declaration and in
            /// id order (28 to 30, then 31 to 33).
            /// </summary>
            [Event(28, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Start, Task = Tasks.GetSpoProviderConfig)]
            internal void GetSpoProviderConfigStart(Guid environmentId, string providerName)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(28, environmentId, providerName);
                }
            }

            [Event(29, Level = EventLevel.Error, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Info, Task = Tasks.GetSpoProviderConfig)]
            internal void GetSpoProviderConfigInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(29, environmentId, errorType, errorMessage);
                }
            }

            [Event(30, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Stop, Task = Tasks.GetSpoProviderConfig)]
            internal void GetSpoProviderConfigStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(30, environmentId);
                }
            }

            [Event(31, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Start, Task = Tasks.GetAadProviderConfig)]
            internal void GetAadProviderConfigStart(Guid environmentId, string providerName)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(31, environmentId, providerName);
                }
            }

            [Event(32, Level = EventLevel.Error, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Info, Task = Tasks.GetAadProviderConfig)]
            internal void GetAadProviderConfigInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(32, environmentId, errorType, errorMessage);
                }
            }

            [Event(33, Level = EventLevel.Verbose, Keywords = Keywords.GatewayClient, Opcode = EventOpcode.Stop, Task = Tasks.GetAadProviderConfig)]
            internal void GetAadProviderConfigStop(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(33, environmentId);
                }
            }

            /// <summary>
            /// Init keyword is bit 2, value 4. A listener enabling only GatewayClient (mask 0x2)
            /// does not receive initialization events.
            /// </summary>
            [Event(34, Level = EventLevel.Verbose, Keywords = Keywords.Init, Opcode = EventOpcode.Start, Task = Tasks.Init)]
            internal void InitStart(Guid environmentId)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(34, environmentId);
                }
            }

            /// <summary>
            /// Error-level event 35, written by the logger's InitFailed.
            /// </summary>
            [Event(35, Level = EventLevel.Error, Keywords = Keywords.Init, Opcode = EventOpcode.Info, Task = Tasks.Init)]
            internal void InitInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(35, environmentId, errorType, errorMessage);
                }
            }

            /// <summary>
            /// The boolean is written as a one-field flag after the environment id.
            /// </summary>
            [Event(36, Level = EventLevel.Verbose, Keywords = Keywords.Init, Opcode = EventOpcode.Stop, Task = Tasks.Init)]
            internal void InitStop(Guid environmentId, bool badgerLinkStatus)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(36, environmentId, badgerLinkStatus);
                }
            }

            /// <summary>
            /// Config keyword is bit 3, value 8, separate from the other three, so configuration
            /// fetching can be traced on its own.
            /// </summary>
            [Event(37, Level = EventLevel.Verbose, Keywords = Keywords.Config, Opcode = EventOpcode.Start, Task = Tasks.GetPearlConfig)]
            internal void GetPearlConfigStart(Guid environmentId, string uriString, string apiVersion, string thumbprint)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(37, environmentId, uriString, apiVersion, thumbprint);
                }
            }

            /// <summary>
            /// Error event 38 receives either the fixed "System.Exception" text or a short
            /// exception type name, depending on which logger overload called it.
            /// </summary>
            [Event(38, Level = EventLevel.Error, Keywords = Keywords.Config, Opcode = EventOpcode.Info, Task = Tasks.GetPearlConfig)]
            internal void GetPearlConfigInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(38, environmentId, errorType, errorMessage);
                }
            }

            /// <summary>
            /// The two strings are never null here, because the logger replaces nulls with empty
            /// strings.
            /// </summary>
            [Event(39, Level = EventLevel.Verbose, Keywords = Keywords.Config, Opcode = EventOpcode.Stop, Task = Tasks.GetPearlConfig)]
            internal void GetPearlConfigStop(Guid environmentId, string badgerUri, string apiVersion)
            {
                if (this.IsEnabled())
                {
                    WriteEvent(39, environmentId, badgerUri, apiVersion);
                }
            }

            /// <summary>
            /// Task values group each operation's Start, Info and Stop events, and each event
            /// attribute refers to one of them. The values are distinct powers of two from 1 to
            /// 4096, but an event carries a single task, not a combination.
            /// </summary>
            public static class Tasks
            {
                public const EventTask DescribeSchema = (EventTask)1;
                public const EventTask Execute = (EventTask)2;
                public const EventTask GetSyncAudit = (EventTask)4;
                public const EventTask StartProviderSync = (EventTask)8;
                public const EventTask ConfigureSharePointOnlineProvider = (EventTask)16;
                public const EventTask ConfigureAzureAdProvider = (EventTask)32;
                public const EventTask ConfigureProviderSchedule = (EventTask)64;
                public const EventTask ConfigureProviderDatabase = (EventTask)128;
                public const EventTask ListProviderConfiguration = (EventTask)256;
                public const EventTask GetSpoProviderConfig = (EventTask)512;
                public const EventTask GetAadProviderConfig = (EventTask)1024;
                public const EventTask Init = (EventTask)2048;
                public const EventTask GetPearlConfig = (EventTask)4096;
            }

            /// <summary>
            /// Keywords are bit flags that a listener combines into a mask: Broker 1, GatewayClient
            /// 2, Init 4, Config 8. For example, a mask of 0xA enables GatewayClient and Config
            /// events and leaves Broker and Init off.
            /// </summary>
            public static class Keywords
            {
                public const EventKeywords Broker = (EventKeywords)(1L << 0);
                public const EventKeywords GatewayClient = (EventKeywords)(1L << 1);
                public const EventKeywords Init = (EventKeywords)(1L << 2);
                public const EventKeywords Config = (EventKeywords)(1L << 3);
            }

            [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "defined default")]
            public static class EventIds
            {
                /// <summary>
                /// Ids run from 4 to 39 without gaps, three per operation: twelve groups of Start,
                /// Info and Stop.
                /// </summary>
                public const int ExecuteStart = 4;
                public const int ExecuteInfo = 5;
                public const int ExecuteStop = 6;
                public const int GetSyncAuditStart = 7;
                public const int GetSyncAuditInfo = 8;
                public const int GetSyncAuditStop = 9;
                public const int StartProviderSyncStart = 10;
                public const int StartProviderSyncInfo = 11;
                public const int StartProviderSyncStop = 12;
                public const int ConfigureSharePointOnlineProviderStart = 13;
                public const int ConfigureSharePointOnlineProviderInfo = 14;
                public const int ConfigureSharePointOnlineProviderStop = 15;
                public const int ConfigureAzureAdProviderStart = 16;
                public const int ConfigureAzureAdProviderInfo = 17;
                public const int ConfigureAzureAdProviderStop = 18;
                public const int ConfigureProviderDatabaseStart = 19;
                public const int ConfigureProviderDatabaseInfo = 20;
                public const int ConfigureProviderDatabaseStop = 21;
                public const int ConfigureProviderScheduleStart = 22;
                public const int ConfigureProviderScheduleInfo = 23;
                public const int ConfigureProviderScheduleStop = 24;
                public const int ListProviderConfigurationStart = 25;
                public const int ListProviderConfigurationInfo = 26;
                public const int ListProviderConfigurationStop = 27;
                public const int GetSpoProviderConfigStart = 28;
                public const int GetSpoProviderConfigInfo = 29;
                public const int GetSpoProviderConfigStop = 30;
                public const int GetAadProviderConfigStart = 31;
                public const int GetAadProviderConfigInfo = 32;
                public const int GetAadProviderConfigStop = 33;
                public const int InitStart = 34;
                public const int InitInfo = 35;
                public const int InitStop = 36;
                public const int GetPearlConfigStart = 37;
                public const int GetPearlConfigInfo = 38;
                public const int GetPearlConfigStop = 39;
            }
        }
    }
}
