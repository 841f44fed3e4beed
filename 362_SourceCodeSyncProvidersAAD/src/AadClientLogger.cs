/*
 * Turns calls from the AAD sync client into EventSource events. Each IAadClientLogger method
 * normalizes its arguments and forwards them to the single nested AadClientEventSource instance.
 * That instance writes an event only when a listener has enabled the source. Null strings and URIs
 * become empty strings, and a null page info becomes zero counts and empty links. An access token
 * is reduced to a mask, so the token itself never reaches the event stream. Start and Stop methods
 * map to Start/Stop opcode pairs under one task per operation, and the instruction methods emit
 * one Info event per property or linked key.
 */
using System;
using System.Diagnostics.Tracing;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Interfaces;

namespace SourceCode.Sync.Providers.AAD
{
    /// <summary>
    /// Holds no fields of its own; every method delegates to AadClientEventSource.Provider after
    /// normalizing its arguments.
    /// </summary>
    internal sealed class AadClientLogger : IAadClientLogger
    {
        /// <summary>
        /// Private, so Default is the only instance created from this class.
        /// </summary>
        private AadClientLogger()
        {
        }

        /// <inheritdoc/>
        public void ExecuteDifferentialQueryStart(Guid environmentId, Uri baseUrl) => AadClientEventSource.Provider.ExecuteDifferentialQueryStart(
            environmentId,
            EmptyIfNull(baseUrl?.ToString()));

        /// <inheritdoc/>
        public void ExecuteDifferentialQueryStop(Guid environmentId, int pageCount) => AadClientEventSource.Provider.ExecuteDifferentialQueryStop(environmentId, pageCount);

        /// <inheritdoc/>
        public void GetOAuthTokenStart(Guid environmentId, string authEndpoint, string clientId) => AadClientEventSource.Provider.GetOAuthTokenStart(
            environmentId,
            EmptyIfNull(authEndpoint),
            EmptyIfNull(clientId));

        /// <inheritdoc/>
        public void GetOAuthTokenStop(Guid environmentId) => AadClientEventSource.Provider.GetOAuthTokenStop(environmentId);

        /// <inheritdoc/>
        public void ExecuteSyncQueryStart(Guid environmentId, int pageIndex, Uri queryUri) => AadClientEventSource.Provider.ExecuteSyncQueryStart(
            environmentId,
            pageIndex,
            EmptyIfNull(queryUri?.ToString()));

        /// <inheritdoc/>
        public void ExecuteSyncQueryStop(Guid environmentId, AadPageInfo pageInfo) => AadClientEventSource.Provider.ExecuteSyncQueryStop(
            environmentId,
            pageInfo?.PageIndex ?? 0,
            pageInfo?.IdentityCount ?? 0,
            pageInfo?.PropertyCount ?? 0,
            pageInfo?.LinkCount ?? 0,
            EmptyIfNull(pageInfo?.DeltaLink),
            EmptyIfNull(pageInfo?.NextLink));

        /// <inheritdoc/>
        public void InvokeCallbackStart(Guid environmentId, string callback, AadPageInfo pageInfo) => AadClientEventSource.Provider.InvokeCallbackStart(
            environmentId,
            EmptyIfNull(callback),
            pageInfo?.PageIndex ?? 0,
            pageInfo?.IdentityCount ?? 0,
            pageInfo?.PropertyCount ?? 0,
            pageInfo?.LinkCount ?? 0,
            EmptyIfNull(pageInfo?.DeltaLink),
            EmptyIfNull(pageInfo?.NextLink));

        /// <inheritdoc/>
        public void InvokeCallbackStop(Guid environmentId) => AadClientEventSource.Provider.InvokeCallbackStop(environmentId);

        /// <inheritdoc/>
        public void WriteInstruction(Guid environmentId, IdentityInstruction instruction) => AadClientEventSource.Provider.WriteInstructionInfo(
            environmentId,
            "IdentityInstruction",
            EmptyIfNull(instruction.Key.StringValue),
            string.Empty,
            string.Empty);

        /// <inheritdoc/>
        public void WriteInstruction(Guid environmentId, PropertyInstruction instruction)
        {
            // Emits one event per property, so an instruction with three properties yields three
            // events and one with no properties yields none; the related-key field stays empty.
            foreach (var value in instruction.Properties)
            {
                AadClientEventSource.Provider.WriteInstructionInfo(
                    environmentId,
                    "PropertyInstruction",
                    EmptyIfNull(instruction.Key.StringValue),
                    string.Empty,
                    EmptyIfNull(value.Name));
            }
        }

        /// <inheritdoc/>
        public void WriteInstruction(Guid environmentId, LinkInstruction instruction)
        {
            // Links are handled the same way, one event per linked key, but keys without a value
            // are skipped, so fewer events than LinkedKeys entries can be written.
            foreach (var value in instruction.LinkedKeys)
            {
                if (value.HasValue)
                {
                    // The linked key goes into the related-identity field and the property field
                    // stays empty, the reverse of the property case above.
                    AadClientEventSource.Provider.WriteInstructionInfo(
                        environmentId,
                        "LinkInstruction",
                        EmptyIfNull(instruction.Key.StringValue),
                        EmptyIfNull(value.StringValue),
                        string.Empty);
                }
            }
        }

        /// <inheritdoc/>
        public void QueryStart(Guid environmentId, Uri queryUri, string accessToken) => AadClientEventSource.Provider.QueryStart(
            environmentId,
            EmptyIfNull(queryUri?.ToString()),
            string.IsNullOrEmpty(accessToken) ? string.Empty : "***");

        /// <inheritdoc/>
        public void QueryFailed(Guid environmentId, Exception e) => AadClientEventSource.Provider.QueryInfo(environmentId, EmptyIfNull(e?.GetType().FullName), EmptyIfNull(e?.Message));

        /// <inheritdoc/>
        public void QueryStop(Guid environmentId) => AadClientEventSource.Provider.QueryStop(environmentId);

        /// <inheritdoc/>
        public void QueryResponseJson(Guid environmentId, string json) => AadClientEventSource.Provider.QueryResponseJson(environmentId, EmptyIfNull(json));

        /// <summary>
        /// Used on every string payload, including ToString results of nullable URIs and page
        /// links, so events carry an empty string instead of null.
        /// </summary>
        internal static string EmptyIfNull(string s) => s ?? string.Empty;

        /// <summary>
        /// Shared instance for callers, since the constructor is private.
        /// </summary>
        internal static readonly AadClientLogger Default = new AadClientLogger();

        /// <summary>
        /// Name is the provider name that listeners subscribe to; LocalizationResources names the
        /// resource set EventSource uses to look up localized event text.
        /// </summary>
        [EventSource(Name = "SourceCode-Sync-Providers-AAD-V1", LocalizationResources = "SourceCode.Sync.Providers.AAD.Properties.Resources")]
        internal sealed class AadClientEventSource : EventSource
        {
            /// <summary>Defines the IDs for event source events.</summary>
            public static class EventIds
            {
                /// <summary>
                /// Each id must agree with both the id in its method's Event attribute and the id
                /// passed to WriteEvent, because EventSource requires them to match; changing a
                /// value changes the event identity seen by listeners.
                /// </summary>
                public const int ExecuteDifferentialQueryStart = 1;
                public const int ExecuteDifferentialQueryStop = 2;
                public const int GetOAuthTokenStart = 3;
                public const int GetOAuthTokenStop = 4;
                public const int ExecuteSyncQueryStart = 5;
                public const int ExecuteSyncQueryStop = 6;
                public const int InvokeCallbackStart = 7;
                public const int InvokeCallbackStop = 8;
                public const int WriteInstructionInfo = 9;
                public const int QueryStart = 10;
                public const int QueryInfo = 11;
                public const int QueryStop = 12;
                public const int QueryResponseJson = 13;
            }

            /// <summary>Defines the keywords for the event source.</summary>
            public static class Keywords
            {
                /// <summary>
                /// Keywords are bit flags, so a listener can enable any combination; for example,
                /// Sync | Http is 6, and each value uses its own bit.
                /// </summary>
                public const EventKeywords OAuth = (EventKeywords)1;
                public const EventKeywords Sync = (EventKeywords)2;
                public const EventKeywords Http = (EventKeywords)4;
            }

            /// <summary>Defines the tasks for the event source.</summary>
            public static class Tasks
            {
                /// <summary>
                /// Each task groups the Start, Stop and Info events of one operation, and all
                /// values are distinct.
                /// </summary>
                public const EventTask ExecuteDifferentialQuery = (EventTask)1;
                public const EventTask GetOAuthToken = (EventTask)2;
                public const EventTask ExecuteSyncQuery = (EventTask)4;
                public const EventTask InvokeCallback = (EventTask)8;
                public const EventTask WriteInstruction = (EventTask)16;
                public const EventTask Query = (EventTask)32;
                public const EventTask Json = (EventTask)64;
            }

            #region Start/Stop events

            /// <summary>
            /// The differential query pair is the only one in the Operational channel at
            /// Informational level; the remaining events are Analytic or Debug and mostly Verbose.
            /// </summary>
            [Event(EventIds.ExecuteDifferentialQueryStart, Task = Tasks.ExecuteDifferentialQuery, Opcode = EventOpcode.Start, Level = EventLevel.Informational, Keywords = Keywords.Sync, Channel = EventChannel.Operational)]
            public void ExecuteDifferentialQueryStart(Guid environmentId, string baseUrl)
            {
                // IsEnabled() is false until some listener enables the source, so the payload
                // write is skipped when no one listens; the caller has already normalized the
                // arguments either way.
                if (IsEnabled())
                {
                    // Arguments must follow the method's parameter order, since EventSource maps
                    // payload fields by position.
                    WriteEvent(EventIds.ExecuteDifferentialQueryStart, environmentId, baseUrl);
                }
            }

            [Event(EventIds.ExecuteDifferentialQueryStop, Task = Tasks.ExecuteDifferentialQuery, Opcode = EventOpcode.Stop, Level = EventLevel.Informational, Keywords = Keywords.Sync, Channel = EventChannel.Operational)]
            public void ExecuteDifferentialQueryStop(Guid environmentId, int pageCount)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ExecuteDifferentialQueryStop, environmentId, pageCount);
                }
            }

            /// <summary>
            /// Token acquisition is logged at Verbose level under the OAuth keyword; a listener set
            /// to Informational or filtering on Sync only will not receive it.
            /// </summary>
            [Event(EventIds.GetOAuthTokenStart, Task = Tasks.GetOAuthToken, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Keywords = Keywords.OAuth, Channel = EventChannel.Analytic)]
            public void GetOAuthTokenStart(Guid environmentId, string authEndpoint, string clientId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetOAuthTokenStart, environmentId, authEndpoint, clientId);
                }
            }

            [Event(EventIds.GetOAuthTokenStop, Task = Tasks.GetOAuthToken, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Keywords = Keywords.OAuth, Channel = EventChannel.Analytic)]
            public void GetOAuthTokenStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetOAuthTokenStop, environmentId);
                }
            }

            [Event(EventIds.ExecuteSyncQueryStart, Task = Tasks.ExecuteSyncQuery, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Keywords = Keywords.Sync, Channel = EventChannel.Analytic)]
            public void ExecuteSyncQueryStart(Guid environmentId, int pageIndex, string queryUri)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ExecuteSyncQueryStart, environmentId, pageIndex, queryUri);
                }
            }

            /// <summary>
            /// The page info arrives flattened; a null page from the outer logger shows up here as
            /// zero counts and empty delta and next links.
            /// </summary>
            [Event(EventIds.ExecuteSyncQueryStop, Task = Tasks.ExecuteSyncQuery, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Keywords = Keywords.Sync, Channel = EventChannel.Analytic)]
            public void ExecuteSyncQueryStop(Guid environmentId, int pageIndex, int identityCount, int propertyCount, int linkCount, string deltaLink, string nextLink)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ExecuteSyncQueryStop, environmentId, pageIndex, identityCount, propertyCount, linkCount, deltaLink, nextLink);
                }
            }

            /// <summary>
            /// Like most calls here, these mixed Guid, int and string arguments go through
            /// WriteEvent's params object[] overload, one payload field per argument.
            /// </summary>
            [Event(EventIds.InvokeCallbackStart, Task = Tasks.InvokeCallback, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Keywords = Keywords.Sync, Channel = EventChannel.Analytic)]
            public void InvokeCallbackStart(Guid environmentId, string callbackName, int pageIndex, int identityCount, int propertyCount, int linkCount, string deltaLink, string nextLink)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.InvokeCallbackStart, environmentId, callbackName, pageIndex, identityCount, propertyCount, linkCount, deltaLink, nextLink);
                }
            }

            [Event(EventIds.InvokeCallbackStop, Task = Tasks.InvokeCallback, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Keywords = Keywords.Sync, Channel = EventChannel.Analytic)]
            public void InvokeCallbackStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.InvokeCallbackStop, environmentId);
                }
            }

            /// <summary>
            /// accessToken arrives already masked by the outer QueryStart, as "***" for a non-empty
            /// token or an empty string otherwise.
            /// </summary>
            [Event(EventIds.QueryStart, Task = Tasks.Query, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Keywords = Keywords.Http, Channel = EventChannel.Analytic)]
            internal void QueryStart(Guid environmentId, string queryUri, string accessToken)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.QueryStart, environmentId, queryUri, accessToken);
                }
            }

            /// <summary>
            /// This is the only Error-level event; the outer QueryFailed sends the exception type's
            /// full name and message, both empty when the exception is null.
            /// </summary>
            [Event(EventIds.QueryInfo, Task = Tasks.Query, Opcode = EventOpcode.Info, Level = EventLevel.Error, Keywords = Keywords.Http, Channel = EventChannel.Analytic)]
            internal void QueryInfo(Guid environmentId, string errorType, string errorMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.QueryInfo, environmentId, errorType, errorMessage);
                }
            }

            [Event(EventIds.QueryStop, Task = Tasks.Query, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Keywords = Keywords.Http, Channel = EventChannel.Analytic)]
            internal void QueryStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.QueryStop, environmentId);
                }
            }

            /// <summary>
            /// Version = 1 declares this event's schema version to listeners; the whole response
            /// body is written as one string payload in the Debug channel.
            /// </summary>
            [Event(EventIds.QueryResponseJson, Task = Tasks.Json, Opcode = EventOpcode.Info, Version = 1, Level = EventLevel.Verbose, Keywords = Keywords.Http, Channel = EventChannel.Debug)]
            internal void QueryResponseJson(Guid environmentId, string json)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.QueryResponseJson, environmentId, json);
                }
            }

            #endregion // Start/Stop events

            #region WriteEvents

            /// <summary>
            /// The outer WriteInstruction overloads always fill identityKey and fill either
            /// relatedIdentityKey (links) or property (properties), leaving the other empty;
            /// identity instructions leave both empty.
            /// </summary>
            [Event(EventIds.WriteInstructionInfo, Task = Tasks.WriteInstruction, Opcode = EventOpcode.Info, Level = EventLevel.Verbose, Keywords = Keywords.Sync, Channel = EventChannel.Analytic)]
            public void WriteInstructionInfo(Guid environmentId, string instructionType, string identityKey, string relatedIdentityKey, string property)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.WriteInstructionInfo, environmentId, instructionType, identityKey, relatedIdentityKey, property);
                }
            }

            #endregion // WriteEvents

            /// <summary>Provides the singleton instance of the event source.</summary>
            internal static readonly AadClientEventSource Provider = new AadClientEventSource();

            /// <summary>
            /// Private, so Provider remains the only instance of this event source.
            /// </summary>
            private AadClientEventSource()
            {
            }
        }
    }
}
