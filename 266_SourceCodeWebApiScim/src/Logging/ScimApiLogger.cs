/*
 * Writes request and exception telemetry for the SCIM API to two places: DevLog, which always
 * runs, and a nested EventSource, which is only called when it is enabled. ExecuteRequestStart
 * returns a ScimApiLoggingScope that carries a new activity ID and the caller name. The caller
 * passes that scope back to ExecuteRequestStop so the start and stop events share the activity ID.
 * Exception records get their own fresh activity ID, and the thread's previous ID is restored
 * afterwards. Every event includes the EnvironmentID given at construction, and request-start
 * events also record the user resolved by User.
 */
using SourceCode.Security.Web;
using SourceCode.Web.Api.Common.Logging;
using System;
using System.Diagnostics.Tracing;
using System.Net;
using System.Runtime.CompilerServices;

namespace SourceCode.Web.Api.Scim.Logging
{
    public class ScimApiLogger : IScimApiLogger
    {
        /// <summary>
        /// The EventSource name that listeners subscribe to, used in the nested logger's attribute.
        /// </summary>
        internal const string ScimApiProvider = "SourceCode-WebApi-Scim-REST";

        /// <summary>
        /// Same resource base name as the LocalizationResources literal on the nested event source.
        /// </summary>
        private const string ScimApiResource = "SourceCode.Web.Api.Scim.Resources.Logging";

        /// <summary>
        /// Read once. It replaces blank response bodies in the debug stop event.
        /// </summary>
        private static readonly string _missingRequestBody = Resources.Logging.MissingRequestBody;

        private string _user;

        internal static NestedETWScimApiServiceLogger EtwLogger { get; } = new NestedETWScimApiServiceLogger();

        /// <summary>
        /// Caches "Label:UserID" from the current identity on first success, and returns that cache
        /// on later calls. When there is no identity, the anonymous-logon text is returned but not
        /// cached, so the identity is looked up again next time.
        /// </summary>
        internal string User
        {
            get
            {
                K2AuthenticationIdentity currentIdentity = K2AuthenticationIdentity.GetCurrent();
                if (!String.IsNullOrWhiteSpace(_user))
                {
                    return _user;
                }

                if (currentIdentity is null)
                {
                    return Resources.Logging.AnonymousLogon;
                }

                _user = currentIdentity.Label + ':' + currentIdentity.K2UserID;
                return _user;
            }
        }

        public Guid EnvironmentID { get; }

        public ScimApiLogger(Guid environmentID)
        {
            EnvironmentID = environmentID;
        }

        /// <summary>
        /// caller is filled by the compiler with the calling member's name, so a controller method
        /// Get with T = UsersController yields "UsersController.Get".
        /// </summary>
        public ScimApiLoggingScope ExecuteRequestStart<T>(string url, string httpMethod, [CallerMemberName] string caller = null)
        {
            DevLog.Debug($"ETW: Request Start: {httpMethod} {url}");

            // When tracing is disabled this default scope is returned untouched. Its
            // PreviousActivityID is Guid.Empty, so disposing it sets the thread's activity ID to
            // Guid.Empty.
            ScimApiLoggingScope scope = default(ScimApiLoggingScope);
            if (!EtwLogger.IsEnabled())
            {
                return scope;
            }

            // Start mutates this local struct. The caller gets a copy holding the new ActivityID
            // and the thread's previous activity ID.
            scope.Start<T>(caller);
            EtwLogger.ExecuteRequestStart(EnvironmentID, User, url, httpMethod, scope.ActivityID, scope.Caller);

            return scope;
        }

        /// <summary>
        /// The response body is written to DevLog even when tracing is off.
        /// </summary>
        public void ExecuteRequestStop(ScimApiLoggingScope scope, HttpStatusCode responseCode, string responseBody)
        {
            DevLog.Debug($"ETW: Request Stop: {(int)responseCode:D} - {responseCode:G}");
            DevLog.Debug($"ETW: Response Body: {responseBody}");

            if (!EtwLogger.IsEnabled())
            {
                return;
            }

            // The debug event is written before the stop event. Both set the thread activity ID to
            // the scope's ID and leave it there, so restoring the previous ID is left to the
            // scope's Dispose.
            EtwLogger.DebugRequestStop(EnvironmentID, responseBody, scope.ActivityID);
            EtwLogger.ExecuteRequestStop(EnvironmentID, responseCode, scope.ActivityID);
        }

        public void RecordExceptionInfo<T>(Exception exception)
        {
            RecordExceptionInfo(exception, typeof(T));
        }

        /// <summary>
        /// A null exception produces only a warning and no event.
        /// </summary>
        public void RecordExceptionInfo(Exception exception, Type source = null)
        {
            if (exception == null)
            {
                DevLog.Warn("Attempting to log NULL exception - ignoring.");
                return;
            }

            DevLog.Error(exception);

            // With source = UsersController and TargetSite "GetUser", this gives
            // "UsersController.GetUser". If TargetSite is null it gives "UsersController.", and
            // with no source it gives the bare method name or null.
            string caller = source != null ? source.Name + '.' + exception.TargetSite?.Name : exception.TargetSite?.Name;
            if (!EtwLogger.IsEnabled())
            {
                return;
            }
            EtwLogger.RecordExceptionInfo(EnvironmentID, exception, caller, Guid.NewGuid());
        }

        /// <summary>
        /// The exception goes to DevLog as a warning together with actionTaken. The event's
        /// executing member is "TypeName.caller".
        /// </summary>
        public void RecordExceptionInfoAsWarning<T>(Exception exception, string actionTaken, [CallerMemberName] string caller = null)
        {
            DevLog.Warn(exception, String.Format("Non-critical exception occurred: {0}", actionTaken));
            if (!EtwLogger.IsEnabled())
            {
                return;
            }

            EtwLogger.RecordExceptionAsWarning(EnvironmentID, exception, typeof(T).Name + '.' + caller, Guid.NewGuid());
        }

        /// <summary>SCIM API Service Logger.</summary>
        /// <remarks>
        /// Records serial activity.
        ///
        /// Task ID's are meant to organize events into groups.
        /// In theory, you should be able to assign a task to
        /// a single method, but you could also group events if
        /// you wanted to.
        /// </remarks>
        [EventSource(Name = ScimApiProvider, LocalizationResources = "SourceCode.Web.Api.Scim.Resources.Logging")]
        internal sealed class NestedETWScimApiServiceLogger : EventSource
        {
            /// <summary>
            /// The parameter order here fixes the event payload order. The NonEvent wrapper below
            /// passes caller as ExecutingMember, second after EnvironmentID, even though it
            /// receives caller last.
            /// </summary>
            [Event(EventIds.RequestStart, Channel = EventChannel.None, Level = EventLevel.Informational, Opcode = EventOpcode.Start, Task = Tasks.ExecuteRequest)]
            private void ExecuteRequestStart(Guid EnvironmentID, string ExecutingMember, string RequestedBy, string EndPointUrl, string HTTPMethodType) => WriteEvent(EventIds.RequestStart, EnvironmentID, ExecutingMember, RequestedBy, EndPointUrl, HTTPMethodType);

            /// <summary>
            /// Sets the thread activity ID first so the start event is stamped with the scope's ID.
            /// </summary>
            [NonEvent]
            public void ExecuteRequestStart(Guid environmentId, string requestedBy, string endPointUrl, string httpMethodType, Guid activityId, string caller)
            {
                SetCurrentThreadActivityId(activityId);
                ExecuteRequestStart(environmentId, caller, requestedBy, endPointUrl, httpMethodType);
            }

            [Event(EventIds.RequestStop, Channel = EventChannel.None, Level = EventLevel.Informational, Opcode = EventOpcode.Stop, Task = Tasks.ExecuteRequest)]
            private void ExecuteRequestStop(Guid EnvironmentID, HttpStatusCode ResponseCode) => WriteEvent(EventIds.RequestStop, EnvironmentID, ResponseCode);

            [NonEvent]
            internal void ExecuteRequestStop(Guid environmentId, HttpStatusCode responseCode, Guid activityId)
            {
                SetCurrentThreadActivityId(activityId);
                ExecuteRequestStop(environmentId, responseCode);
            }

            /// <summary>
            /// Verbose event on the Debug channel, so only listeners that enable that level receive
            /// response bodies.
            /// </summary>
            [Event(EventIds.DebugRequestStop, Channel = EventChannel.Debug, Level = EventLevel.Verbose, Opcode = EventOpcode.Stop, Task = Tasks.ExecuteRequest)]
            private void DebugRequestStop(Guid EnvironmentID, string ResponseBody) => WriteEvent(EventIds.DebugRequestStop, EnvironmentID, ResponseBody);

            [NonEvent]
            internal void DebugRequestStop(Guid environmentId, string responseBody, Guid activityId)
            {
                SetCurrentThreadActivityId(activityId);

                // Null, empty or whitespace bodies are replaced by the resource text.
                if (String.IsNullOrWhiteSpace(responseBody))
                {
                    responseBody = _missingRequestBody;
                }

                DebugRequestStop(environmentId, responseBody);
            }

            [Event(EventIds.RecordExceptionInfo, Channel = EventChannel.None, Level = EventLevel.Error, Opcode = EventOpcode.Info, Task = Tasks.RecordException)]
            private void RecordExceptionInfo(Guid EnvironmentID, string ExceptionMessage, string ExceptionSource, string ExceptionTrace, string InnerException, string ExecutingMember)
            {
                WriteEvent(EventIds.RecordExceptionInfo, EnvironmentID, ExceptionMessage, ExceptionSource, ExceptionTrace, InnerException, ExecutingMember);
            }

            [NonEvent]
            internal void RecordExceptionInfo(Guid environmentID, Exception exception, string caller, Guid activityID)
            {
                // Flattens the exception into strings. The inner exception is written as its full
                // ToString output, or null when there is none.
                RecordStaticEvent(activityID, () => RecordExceptionInfo(environmentID, exception.Message, exception.Source, exception.StackTrace, exception.InnerException?.ToString(), caller));
            }

            [Event(EventIds.RecordExceptionAsWarning, Channel = EventChannel.None, Level = EventLevel.Warning, Opcode = EventOpcode.Info, Task = Tasks.RecordException)]
            private void RecordExceptionAsWarning(Guid EnvironmentID, string ExceptionMessage, string ExceptionSource, string ExceptionTrace, string InnerException, string ExecutingMember)
            {
                WriteEvent(EventIds.RecordExceptionAsWarning, EnvironmentID, ExceptionMessage, ExceptionSource, ExceptionTrace, InnerException, ExecutingMember);
            }

            [NonEvent]
            internal void RecordExceptionAsWarning(Guid environmentID, Exception exception, string caller, Guid activityID)
            {
                RecordStaticEvent(activityID, () => RecordExceptionAsWarning(environmentID, exception.Message, exception.Source, exception.StackTrace, exception.InnerException?.ToString(), caller));
            }

            /// <summary>
            /// Runs action under activityID and always restores the thread's previous activity ID
            /// in finally, even if writing the event throws.
            /// </summary>
            [NonEvent]
            private void RecordStaticEvent(Guid activityID, Action action)
            {
                Guid oldActivity = CurrentThreadActivityId;
                SetCurrentThreadActivityId(activityID);
                try
                {
                    action();
                }
                finally
                {
                    SetCurrentThreadActivityId(oldActivity);
                }
            }

            /// <summary>
            /// Each ID must match the Event attribute on the method that passes it to WriteEvent.
            /// Changing a value changes the ID that listeners see.
            /// </summary>
            private static class EventIds
            {
                public const int RequestStart = 1;
                public const int RequestStop = 2;
                public const int DebugRequestStop = 3;
                public const int RecordExceptionInfo = 4;
                public const int RecordExceptionAsWarning = 5;
            }

            /// <summary>
            /// Tasks group events. The start, stop and debug-stop events share ExecuteRequest, so
            /// their Start and Stop opcodes pair up.
            /// </summary>
            public static class Tasks
            {
                public const EventTask ExecuteRequest = (EventTask)1;
                public const EventTask RecordException = (EventTask)2;
            }
        }
    }
}
