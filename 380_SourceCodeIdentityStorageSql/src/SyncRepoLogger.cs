/*
 * Turns repository lifecycle calls into ETW events through one nested EventSource. Each interface
 * method replaces null strings with empty ones and strips inline credentials from connection
 * strings. It then forwards to an EtwEventSource method whose event id, task, opcode, level and
 * keyword come from the constants declared beside it. Failures are logged as Error-level Info
 * events that carry the exception's type name and message. Starts and stops share a task with
 * Start and Stop opcodes, so a consumer can pair them. No state is kept beyond the two static
 * singletons.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics.Tracing;
using SourceCode.Identity.Storage.Sql.Interfaces;
using SourceCode.Identity.Storage.Sql.SqlClient;

namespace SourceCode.Identity.Storage.Sql
{
    internal sealed class SyncRepoLogger : ISyncRepositoryLogger
    {
        /// <summary>
        /// The only instance, because the constructor is private; callers use it through
        /// ISyncRepositoryLogger.
        /// </summary>
        internal static readonly SyncRepoLogger Default = new SyncRepoLogger();

        private SyncRepoLogger() { }

        public void CreateSchemaInstance(DbFqn dbFqn, string connectionString)
        {
            // The connection string passes through ClearCredentials here, so a malformed string
            // throws from the builder before any event is written.
            EtwEventSource.Log.CreateSchemaInfo(
                serverFqn: EmptyIfNull(dbFqn.ServerFqn),
                databaseName: EmptyIfNull(dbFqn.DatabaseName),
                connectionString: ClearCredentials(connectionString));
        }
        
        /// <summary>
        /// An exception is recorded as the Error-level UpgradeDatabaseInfo event, not as a separate
        /// failure event. A null exception logs empty type and message strings.
        /// </summary>
        public void UpgradeDatabaseFailed(DbFqn dbFqn, Exception e)
        {
            EtwEventSource.Log.UpgradeDatabaseInfo(
                serverFqn: EmptyIfNull(dbFqn.ServerFqn), 
                databaseName: EmptyIfNull(dbFqn.DatabaseName),
                errorType: EmptyIfNull(e?.GetType()?.FullName),
                errorMessage: EmptyIfNull(e?.Message));
        }

        public void UpgradeDatabaseStart(DbFqn dbFqn, string connectionString)
        {
            EtwEventSource.Log.UpgradeDatabaseStart(
                serverFqn: EmptyIfNull(dbFqn.ServerFqn),
                databaseName: EmptyIfNull(dbFqn.DatabaseName),
                connectionString: ClearCredentials(connectionString));
        }

        public void UpgradeDatabaseStop(DbFqn dbFqn)
        {
            EtwEventSource.Log.UpgradeDatabaseStop(
                serverFqn: EmptyIfNull(dbFqn.ServerFqn),
                databaseName: EmptyIfNull(dbFqn.DatabaseName));
        }

        public void CreateSyncInstance(Guid environmentId, string connectionString)
        {
            // The environment id is a Guid value, so it needs no null handling. Only the
            // connection string is sanitised.
            EtwEventSource.Log.CreateSyncInfo(
                environmentId: environmentId,
                connectionString: ClearCredentials(connectionString));
        }

        /// <summary>
        /// The interface's providerInstanceName and providerName arrive here positionally as
        /// registeredInstance and registeredProvider. instructionCount is forwarded unchanged,
        /// including zero or negative values.
        /// </summary>
        public void ProcessAsyncStart(Guid environmentId, int instructionCount, string registeredInstance, string registeredProvider)
        {
            EtwEventSource.Log.ProcessAsyncStart(
                environmentId: environmentId,
                instructionCount: instructionCount,
                registeredInstance: EmptyIfNull(registeredInstance),
                registeredProvider: EmptyIfNull(registeredProvider));
        }

        public void ProcessAsyncFailed(Guid environmentId, Exception e)
        {
            // This uses the same error-reporting shape as the other Failed methods: the full type
            // name of the exception plus its message, each empty when absent.
            EtwEventSource.Log.ProcessAsyncInfo(
                environmentId: environmentId,
                errorType: EmptyIfNull(e?.GetType()?.FullName),
                errorMessage: EmptyIfNull(e?.Message));
        }

        public void ProcessAsyncStop(Guid environmentId)
        {
            EtwEventSource.Log.ProcessAsyncStop(
                environmentId: environmentId);
        }

        public void RemoveIdentitiesAsyncStart(Guid environmentId, string registeredInstance, string registeredProvider)
        {
            EtwEventSource.Log.RemoveIdentitiesAsyncStart(
                environmentId: environmentId,
                registeredInstance: EmptyIfNull(registeredInstance),
                registeredProvider: EmptyIfNull(registeredProvider));
        }

        public void RemoveIdentitiesAsyncFailed(Guid environmentId, Exception e)
        {
            EtwEventSource.Log.RemoveIdentitiesAsyncInfo(
                environmentId: environmentId,
                errorType: EmptyIfNull(e?.GetType()?.FullName),
                errorMessage: EmptyIfNull(e?.Message));
        }

        public void RemoveIdentitiesAsyncStop(Guid environmentId)
        {
            EtwEventSource.Log.RemoveIdentitiesAsyncStop(
                environmentId: environmentId);
        }

        /// <summary>
        /// The sync state is logged as given, apart from null becoming empty.
        /// </summary>
        public void ProcessSyncStateAsyncStart(Guid environmentId, string registeredInstance, string registeredProvider, string syncState)
        {
            EtwEventSource.Log.ProcessSyncStateAsyncStart(
                environmentId: environmentId,
                registeredInstance: EmptyIfNull(registeredInstance),
                registeredProvider: EmptyIfNull(registeredProvider),
                syncState: EmptyIfNull(syncState));
        }

        public void ProcessSyncStateAsyncFailed(Guid environmentId, Exception e)
        {
            EtwEventSource.Log.ProcessSyncStateAsyncInfo(
                environmentId: environmentId,
                errorType: EmptyIfNull(e?.GetType()?.FullName),
                errorMessage: EmptyIfNull(e?.Message));
        }

        public void ProcessSyncStateAsyncStop(Guid environmentId)
        {
            EtwEventSource.Log.ProcessSyncStateAsyncStop(
                environmentId: environmentId);
        }

        /// <summary>
        /// Returns an empty string for null or empty input without building anything. Otherwise
        /// SqlConnectionStringBuilder parses the string, ClearInlineCredentials is applied, and the
        /// builder regenerates the text, so the keyword spelling and order can differ from the
        /// input.
        /// </summary>
        internal string ClearCredentials(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return String.Empty;
            // The builder throws ArgumentException when the string cannot be parsed, and that
            // exception reaches the caller of the logging method.
            var builder = new SqlConnectionStringBuilder(connectionString);
            builder.ClearInlineCredentials();
            return builder.ConnectionString;
        }

        /// <summary>
        /// Used on every string payload, so no event is written with a null string argument.
        /// </summary>
        internal static string EmptyIfNull(string s)
        {
            if (s == null)
                return String.Empty;
            return s;
        }
        
        /// <summary>
        /// Consumers find this provider by Name, so renaming it changes what listeners must
        /// subscribe to. LocalizationResources names the resource set used for localized event
        /// text.
        /// </summary>
        [EventSource(Name = "SourceCode-Badger-Storage-Sql-V2",
            LocalizationResources = "SourceCode.Identity.Storage.Sql.Properties.Resources")]
        internal sealed class EtwEventSource : EventSource
        {
            /// <summary>
            /// The single source instance. The private constructor prevents a second source with
            /// the same name.
            /// </summary>
            internal static readonly EtwEventSource Log = new EtwEventSource();
                        
            private EtwEventSource()
            {
            }

            /// <summary>
            /// Every id from 1 to 14 appears in exactly one Event attribute. The id in a method's
            /// attribute must match the one it passes to WriteEvent, and the parameter order must
            /// match the event's payload.
            /// </summary>
            public static class EventIds
            {
                #region Sync Processes

                public const int ProcessAsyncInfo = 1;
                public const int CreateSyncInfo = 2;
                public const int ProcessAsyncStart = 3;
                public const int ProcessAsyncStop = 4;

                public const int UpgradeDatabaseStart = 5;
                public const int UpgradeDatabaseStop = 6;
                public const int UpgradeDatabaseInfo = 7;
                public const int CreateSchemaInfo = 8;

                public const int RemoveIdentitiesAsyncStart = 9;
                public const int RemoveIdentitiesAsyncInfo = 10;
                public const int RemoveIdentitiesAsyncStop = 11;

                public const int ProcessSyncStateAsyncInfo = 12;
                public const int ProcessSyncStateAsyncStart = 13;
                public const int ProcessSyncStateAsyncStop = 14;
                #endregion
            }

            /// <summary>
            /// Bit flags (1, 2, 4, 8), so a listener can combine them to filter. Error and one-off
            /// Info events use Diagnostic or Deployment, while start and stop events use Sync or
            /// Deployment.
            /// </summary>
            public static class Keywords
            {
                public const EventKeywords Sync = (EventKeywords)1L;
                public const EventKeywords Deployment = (EventKeywords)(1L << 1);
                public const EventKeywords Diagnostic = (EventKeywords)(1L << 2);
                public const EventKeywords Remove = (EventKeywords)(1L << 3);
            }

            /// <summary>
            /// Six distinct task values. Each groups the Start, Stop and Info events of one
            /// operation.
            /// </summary>
            public static class Tasks
            {
                public const EventTask ProcessAsync = (EventTask)(1 << 0);
                public const EventTask UpgradeDatabase = (EventTask)(1 << 1);
                public const EventTask CreateSync = (EventTask)(1 << 2);
                public const EventTask CreateSchema = (EventTask)(1 << 3);
                public const EventTask RemoveIdentitiesAsync = (EventTask)(1 << 4);
                public const EventTask ProcessSyncStateAsync = (EventTask)(1 << 5);
            }

            #region Sync Processes

            /// <summary>
            /// This is an Info opcode at Error level, which is how processing failures are
            /// reported. It falls under the Diagnostic keyword rather than Sync.
            /// </summary>
            [Event(eventId: EventIds.ProcessAsyncInfo, Level = EventLevel.Error, Task = Tasks.ProcessAsync,
                Opcode = EventOpcode.Info,
                Channel = EventChannel.Debug, Keywords = Keywords.Diagnostic)]
            internal void ProcessAsyncInfo(Guid environmentId, string errorType, string errorMessage)
            {
                // The argument-less IsEnabled check skips WriteEvent when no session listens.
                // Filtering by level and keyword is left to WriteEvent.
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.ProcessAsyncInfo, environmentId, errorType, errorMessage);
            }

            /// <summary>
            /// Informational, not an error, despite sharing the Info opcode with the failure
            /// events.
            /// </summary>
            [Event(eventId: EventIds.CreateSyncInfo, Level = EventLevel.Informational, Task = Tasks.CreateSync,
                Opcode = EventOpcode.Info,
                Channel = EventChannel.Debug, Keywords = Keywords.Diagnostic)]
            internal void CreateSyncInfo(Guid environmentId, string connectionString)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.CreateSyncInfo, environmentId, connectionString);
            }

            /// <summary>
            /// Starts the ProcessAsync task. instructionCount is the only integer payload in this
            /// source.
            /// </summary>
            [Event(eventId: EventIds.ProcessAsyncStart, Level = EventLevel.Informational, Task = Tasks.ProcessAsync,
                Opcode = EventOpcode.Start,
                Channel = EventChannel.Debug, Keywords = Keywords.Sync)]
            internal void ProcessAsyncStart(Guid environmentId, int instructionCount, string registeredInstance, string registeredProvider)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.ProcessAsyncStart, environmentId, instructionCount, registeredInstance,
                        registeredProvider);
            }

            /// <summary>
            /// No Level is set, so the attribute's default level applies to this Stop event and the
            /// other Stop events that also omit it.
            /// </summary>
            [Event(eventId: EventIds.ProcessAsyncStop, Task = Tasks.ProcessAsync,
                Opcode = EventOpcode.Stop,
                Channel = EventChannel.Debug, Keywords = Keywords.Sync)]
            internal void ProcessAsyncStop(Guid environmentId)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.ProcessAsyncStop, environmentId);
            }


            /// <summary>
            /// Error-level failure event for identity removal. It uses the Diagnostic keyword, not
            /// Remove.
            /// </summary>
            [Event(eventId: EventIds.RemoveIdentitiesAsyncInfo, Level = EventLevel.Error, Task = Tasks.RemoveIdentitiesAsync,
                Opcode = EventOpcode.Info,
                Channel = EventChannel.Debug, Keywords = Keywords.Diagnostic)]
            internal void RemoveIdentitiesAsyncInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.RemoveIdentitiesAsyncInfo, environmentId, errorType, errorMessage);
            }

            /// <summary>
            /// Uses the Sync keyword, like the other sync start events.
            /// </summary>
            [Event(eventId: EventIds.RemoveIdentitiesAsyncStart, Level = EventLevel.Informational, Task = Tasks.RemoveIdentitiesAsync,
                Opcode = EventOpcode.Start,
                Channel = EventChannel.Debug, Keywords = Keywords.Sync)]
            internal void RemoveIdentitiesAsyncStart(Guid environmentId, string registeredInstance, string registeredProvider)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.RemoveIdentitiesAsyncStart, environmentId, registeredInstance,
                        registeredProvider);
            }


            [Event(eventId: EventIds.RemoveIdentitiesAsyncStop, Task = Tasks.RemoveIdentitiesAsync,
                Opcode = EventOpcode.Stop,
                Channel = EventChannel.Debug, Keywords = Keywords.Sync)]
            internal void RemoveIdentitiesAsyncStop(Guid environmentId)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.RemoveIdentitiesAsyncStop, environmentId);
            }


            /// <summary>
            /// Error-level failure event for sync-state processing. Its payload shape matches the
            /// other failure events.
            /// </summary>
            [Event(eventId: EventIds.ProcessSyncStateAsyncInfo, Level = EventLevel.Error,
                Task = Tasks.ProcessSyncStateAsync, Opcode = EventOpcode.Info,
                Channel = EventChannel.Debug, Keywords = Keywords.Diagnostic)]
            internal void ProcessSyncStateAsyncInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.ProcessSyncStateAsyncInfo, environmentId, errorType, errorMessage);
            }

            /// <summary>
            /// The only event with four string payloads after the environment id.
            /// </summary>
            [Event(eventId: EventIds.ProcessSyncStateAsyncStart, Level = EventLevel.Informational,
                Task = Tasks.ProcessSyncStateAsync, Opcode = EventOpcode.Start,
                Channel = EventChannel.Debug, Keywords = Keywords.Sync)]
            internal void ProcessSyncStateAsyncStart(Guid environmentId, string registeredInstance,
                string registeredProvider, string syncState)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.ProcessSyncStateAsyncStart, environmentId, registeredInstance,
                        registeredProvider, syncState);
            }

            [Event(eventId: EventIds.ProcessSyncStateAsyncStop,
                Task = Tasks.ProcessSyncStateAsync, Opcode = EventOpcode.Stop,
                Channel = EventChannel.Debug, Keywords = Keywords.Sync)]
            internal void ProcessSyncStateAsyncStop(Guid environmentId)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.ProcessSyncStateAsyncStop, environmentId);
            }

            #endregion

            #region Deployment Processes

            /// <summary>
            /// Informational and under Diagnostic, but grouped under the deployment region. The
            /// connection string reaching it has already been through ClearCredentials.
            /// </summary>
            [Event(eventId: EventIds.CreateSchemaInfo, Level = EventLevel.Informational,
                Task = Tasks.CreateSchema, Opcode = EventOpcode.Info,
                Channel = EventChannel.Debug, Keywords = Keywords.Diagnostic)]
            internal void CreateSchemaInfo(string serverFqn, string databaseName, string connectionString)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.CreateSchemaInfo, serverFqn, databaseName, connectionString);
            }

            /// <summary>
            /// Deployment-keyword start event. UpgradeDatabaseStop and UpgradeDatabaseInfo complete
            /// the UpgradeDatabase task.
            /// </summary>
            [Event(eventId: EventIds.UpgradeDatabaseStart, Level = EventLevel.Informational,
                Task = Tasks.UpgradeDatabase, Opcode = EventOpcode.Start,
                Channel = EventChannel.Debug, Keywords = Keywords.Deployment)]
            internal void UpgradeDatabaseStart(string serverFqn, string databaseName, string connectionString)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.UpgradeDatabaseStart, serverFqn, databaseName, connectionString);
            }

            /// <summary>
            /// Unlike the sync Stop events, this Stop event sets its level explicitly to
            /// Informational.
            /// </summary>
            [Event(eventId: EventIds.UpgradeDatabaseStop, Level = EventLevel.Informational,
                Task = Tasks.UpgradeDatabase, Opcode = EventOpcode.Stop,
                Channel = EventChannel.Debug, Keywords = Keywords.Deployment)]
            internal void UpgradeDatabaseStop(string serverFqn, string databaseName)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.UpgradeDatabaseStop, serverFqn, databaseName);
            }

            /// <summary>
            /// Deployment failures stay under the Deployment keyword at Error level, so a
            /// Deployment-only listener still sees them.
            /// </summary>
            [Event(eventId: EventIds.UpgradeDatabaseInfo, Level = EventLevel.Error,
                Task = Tasks.UpgradeDatabase, Opcode = EventOpcode.Info,
                Channel = EventChannel.Debug, Keywords = Keywords.Deployment)]
            internal void UpgradeDatabaseInfo(string serverFqn, string databaseName, string errorType,
                string errorMessage)
            {
                if (this.IsEnabled())
                    this.WriteEvent(EventIds.UpgradeDatabaseInfo, serverFqn, databaseName, errorType, errorMessage);
            }

            #endregion
        }
    }
}
