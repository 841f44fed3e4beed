/*
 * Writes Workflow REST API diagnostics to a debug log and, when a listener has enabled it, to an
 * ETW event source. The request and exception methods log to DevLog first and return early when
 * the event source is off. Request and step start methods create a WorkflowApiLoggingScope that
 * makes a new activity ID current for the thread. The matching stop methods write under that ID,
 * and disposing the scope restores the previous ID, so the required order is start, stop, dispose.
 * Exception events use a fresh activity ID that is restored as soon as the event is written.
 */
using System;
using System.Diagnostics.Tracing;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SourceCode.Security.Web;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Workflow.Logging
{
    #region ETW Fields
    public class WorkflowApiLogger : IWorkflowApiLogger
    {
        private const string WorkflowApiResource = "SourceCode.Web.Api.Workflow.Resources.Logging";
        internal const string WorkflowApiProvider = "SourceCode-WebApi-Workflow-REST";

        private string _user;
        /// <summary>
        /// The value is built from the current identity's label and user ID the first time an
        /// identity is present. It is then cached on this instance and returned on later calls even
        /// if the current identity changes. With no identity, the anonymous text is returned and
        /// nothing is cached.
        /// </summary>
        internal string User
        {
            get
            {
                K2AuthenticationIdentity currentuser = K2AuthenticationIdentity.GetCurrent();

                if (!string.IsNullOrWhiteSpace(_user)) return _user;

                if (currentuser == null) return Resources.Logging.AnonymousLogon;

                _user = $"{currentuser.Label}:{currentuser.K2UserID}";

                return _user;
            }
        }

        /// <summary>
        /// Event numbers shared by the Event attributes and the WriteEvent calls; each pair must
        /// use the same number so the written events match their declarations.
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
        /// The provider name is what ETW listeners enable; event names and messages are looked up
        /// in the Logging resources.
        /// </summary>
        [EventSource(Name = WorkflowApiProvider, LocalizationResources = WorkflowApiResource)]
        internal sealed class NestedETWWorkflowApiServiceLogger : EventSource
        {
            public static class Tasks
            {
                public const EventTask ExecuteRequest = (EventTask)0x1;
                public const EventTask RecordException = (EventTask)0x2;
            }

            /// <summary>
            /// Event methods are private and take their parameters in the order they are written to
            /// the event payload.
            /// </summary>
            [Event(EventIds.RequestStart, Task = Tasks.ExecuteRequest, Opcode = EventOpcode.Start, Level = EventLevel.Informational, Channel = EventChannel.None)]
            // ReSharper disable once UnusedMember.Local
            private void ExecuteRequestStart(Guid EnvironmentID, string ExecutingMember, string RequestedBy, string EndPointUrl, string HTTPMethodType) // Needs to have the same method signature as configured to call below
            {
                WriteEvent(EventIds.RequestStart, EnvironmentID, ExecutingMember, RequestedBy, EndPointUrl, HTTPMethodType);
            }
            /// <summary>
            /// Sets the scope's activity ID on the thread without restoring it, so the start event
            /// and later events share that ID until the scope is disposed. The caller argument
            /// moves to the ExecutingMember position.
            /// </summary>
            [NonEvent]
            public void ExecuteRequestStart(Guid environmentId, string requestedBy, string endPointUrl, string httpMethodType, Guid activityId, string caller)
            {
                SetCurrentThreadActivityId(activityId);
                ExecuteRequestStart(environmentId, caller, requestedBy, endPointUrl, httpMethodType);
            }

            [Event(EventIds.RequestStop, Task = Tasks.ExecuteRequest, Opcode = EventOpcode.Stop, Level = EventLevel.Informational, Channel = EventChannel.None)]
            // ReSharper disable once UnusedMember.Local
            private void ExecuteRequestStop(Guid EnvironmentID, HttpStatusCode ResponseCode) => WriteEvent(EventIds.RequestStop, EnvironmentID, ResponseCode);
            [NonEvent]
            internal void ExecuteRequestStop(Guid environmentId, HttpStatusCode responseCode, Guid activityId)
            {
                // Sets the scope's activity ID again before writing, so the stop event is written
                // under the same ID as its start.
                SetCurrentThreadActivityId(activityId);
                ExecuteRequestStop(environmentId, responseCode);
            }

            [Event(EventIds.DebugRequestStop, Level = EventLevel.Verbose, Opcode = EventOpcode.Stop, Task = Tasks.ExecuteRequest, Channel = EventChannel.Debug)]
            // ReSharper disable once UnusedMember.Local
            private void DebugRequestStop(Guid EnvironmentID, string ResponseBody) => WriteEvent(EventIds.DebugRequestStop, EnvironmentID, ResponseBody);
            [NonEvent]
            internal void DebugRequestStop(Guid environmentId, string responseBody, Guid activityId)
            {
                SetCurrentThreadActivityId(activityId);
                // A blank body is replaced with the resource text for a missing body before the
                // verbose debug-channel event is written.
                if (string.IsNullOrWhiteSpace(responseBody)) responseBody = _missingRequestBody;
                DebugRequestStop(environmentId, responseBody);
            }

            [Event(EventIds.RecordExceptionInfo, Task = Tasks.RecordException, Opcode = EventOpcode.Info, Level = EventLevel.Error, Channel = EventChannel.None)]
            // ReSharper disable once UnusedMember.Local
            private void RecordExceptionInfo(Guid EnvironmentID, string ExceptionMessage, string ExceptionSource, string ExceptionTrace, string InnerException, string ExecutingMember) // Needs to have the same method signature as configured to call below
            {
                WriteEvent(EventIds.RecordExceptionInfo, EnvironmentID, ExceptionMessage, ExceptionSource, ExceptionTrace, InnerException, ExecutingMember);
            }
            [NonEvent]
            internal void RecordExceptionInfo(Guid environmentID, Exception exception, string caller, Guid activityID)
            {
                // The exception is split into message, source, stack trace and inner exception
                // text; the activity ID is set only for this event and then put back.
                RecordStaticEvent(activityID, () =>
                {
                    RecordExceptionInfo(environmentID
                        , exception.Message, exception.Source, exception.StackTrace, exception.InnerException?.ToString()
                        , caller);
                });
            }

            [Event(EventIds.RecordExceptionAsWarning, Task = Tasks.RecordException, Opcode = EventOpcode.Info, Level = EventLevel.Warning, Channel = EventChannel.None)]
            // ReSharper disable once UnusedMember.Local
            private void RecordExceptionAsWarning(Guid EnvironmentID, string ExceptionMessage, string ExceptionSource, string ExceptionTrace, string InnerException, string ExecutingMember) // Needs to have the same method signature as configured to call below
            {
                WriteEvent(EventIds.RecordExceptionAsWarning, EnvironmentID, ExceptionMessage, ExceptionSource, ExceptionTrace, InnerException, ExecutingMember);
            }
            [NonEvent]
            internal void RecordExceptionAsWarning(Guid environmentID, Exception exception, string caller, Guid activityID)
            {
                RecordStaticEvent(activityID, () =>
                {
                    RecordExceptionAsWarning(environmentID
                        , exception.Message, exception.Source, exception.StackTrace, exception.InnerException?.ToString()
                        , caller);
                });
            }

            /// <summary>
            /// Saves the thread's activity ID, writes the event under the given ID, and restores
            /// the saved ID in finally, so a throwing write does not leave the thread on the
            /// event's ID.
            /// </summary>
            [NonEvent]
            private void RecordStaticEvent(Guid activityID, Action action)
            {
                Guid previous = CurrentThreadActivityId;
                SetCurrentThreadActivityId(activityID);
                try { action.Invoke(); } finally { SetCurrentThreadActivityId(previous); }
            }
        }

        /// <summary>
        /// One event source instance, shared by every WorkflowApiLogger, so enabling the provider
        /// affects all of them.
        /// </summary>
        internal static NestedETWWorkflowApiServiceLogger EtwLogger { get; } = new NestedETWWorkflowApiServiceLogger();

        /// <summary>
        /// Static so the nested event source can read it; used as the body text when a response has
        /// none.
        /// </summary>
        private static readonly string _missingRequestBody = Resources.Logging.MissingRequestBody;
        #endregion

        /// <summary>
        /// The environment ID is written as the first field of every ETW event from this instance.
        /// </summary>
        public WorkflowApiLogger(Guid environmentID) => EnvironmentID = environmentID;

        public Guid EnvironmentID { get; }

        public WorkflowApiLoggingScope ExecuteRequestStart<T>(string url, string httpMethod, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            DevLog.Debug($"ETW: Request Start: {httpMethod} {url}");
            
            // When the event source is off, the default scope is returned untouched with empty IDs
            // and a null Caller, and the thread's activity ID is not changed here.
            WorkflowApiLoggingScope details = default;

            if (!EtwLogger.IsEnabled()) return details;

            // Start mutates this local struct in place, creating the activity ID and making it
            // current before the start event is written.
            details.Start<T>(caller);
            
            EtwLogger.ExecuteRequestStart(EnvironmentID, User, url, httpMethod, details.ActivityID, details.Caller);

            return details;
        }

        public void ExecuteRequestStop(WorkflowApiLoggingScope scope, HttpStatusCode responseCode, string responseBody)
        {
            DevLog.Debug($"ETW: Request Stop: {responseCode:D} - {responseCode:G}");
            DevLog.Debug($"ETW: Response Body: {responseBody}");
            // The verbose body event is written before the informational stop event, both under
            // the scope's activity ID.
            if (!EtwLogger.IsEnabled()) return;
            EtwLogger.DebugRequestStop(EnvironmentID, responseBody, scope.ActivityID);
            EtwLogger.ExecuteRequestStop(EnvironmentID, responseCode, scope.ActivityID);
        }

        public void RecordExceptionInfo<T>(Exception exception) => RecordExceptionInfo(exception, typeof(T));

        public void RecordExceptionInfo(Exception exception, Type source = null)
        {
            if (exception == null)
            {
                DevLog.Warn("Attempting to log NULL exception - ignoring.");
                return;
            }

            DevLog.Error(exception);

            // Example: source TasksController and a throwing method OpenTask give
            // TasksController.OpenTask. With no source, only OpenTask is used. Without a
            // TargetSite, the result is TasksController. or null.
            string caller = null != source
                ? source.Name + "." + exception.TargetSite?.Name
                : exception.TargetSite?.Name;

            if (!EtwLogger.IsEnabled()) return;
            // A new activity ID per exception, so the event is not tied to the request's activity;
            // the previous ID is restored afterwards.
            EtwLogger.RecordExceptionInfo(EnvironmentID, exception, caller, Guid.NewGuid());
        }

        public void RecordExceptionInfoAsWarning<T>(Exception exception, string actionTaken, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            DevLog.Warn(exception, $"Non-critical exception occurred: {actionTaken}");
            if (!EtwLogger.IsEnabled()) return;
            // The caller defaults to the calling member's name, so a call from OpenTask with T as
            // TasksController is recorded as TasksController.OpenTask.
            EtwLogger.RecordExceptionAsWarning(EnvironmentID, exception, typeof(T).Name + '.' + caller, Guid.NewGuid());
        }

        /// <summary>
        /// The steps of a request (parsing its fields, checking sign-in, SmartObject calls, task,
        /// task list and process calls) are logged to the debug log, each Start under an activity
        /// scope of its own when ETW is on, as ExecuteRequestStart does.
        /// </summary>
        private WorkflowApiLoggingScope StepStart<T>(string caller, string message)
        {
            DevLog.Debug($"ETW: {typeof(T).Name}.{caller}: {message}");
            WorkflowApiLoggingScope details = default;
            // The debug message is logged either way, but the scope is started and a new activity
            // ID made current only when ETW is on. The caller must dispose the returned scope to
            // restore the previous ID.
            if (EtwLogger.IsEnabled()) details.Start<T>(caller);
            return details;
        }

        /// <summary>
        /// Stop steps only write to the debug log under the scope's Caller. No ETW event is
        /// written, and the activity ID is left for Dispose to restore.
        /// </summary>
        private static void StepStop(WorkflowApiLoggingScope scope, string message)
        {
            DevLog.Debug($"ETW: {scope.Caller}: {message}");
        }

        /// <summary>
        /// Each Start and Stop pair wraps one kind of step. The Start message includes the raw
        /// input, such as the full JSON or XML text, and the Stop message a count or outcome.
        /// </summary>
        public WorkflowApiLoggingScope ParseJsonStart<T>(string json, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) => StepStart<T>(caller, $"Parse JSON: {json}");
        public void ParseJsonStop(WorkflowApiLoggingScope scope) => StepStop(scope, "JSON parsed");
        public WorkflowApiLoggingScope ParseXmlStart<T>(string xml, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) => StepStart<T>(caller, $"Parse XML: {xml}");
        public void ParseXmlStop(WorkflowApiLoggingScope scope) => StepStop(scope, "XML parsed");
        public WorkflowApiLoggingScope CheckAuthStart<T>(string login, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) => StepStart<T>(caller, $"Check sign-in of {login}");
        public void CheckAuthStop(WorkflowApiLoggingScope scope, bool success, string message) => StepStop(scope, $"Sign-in {(success ? "succeeded" : "failed")}: {message}");
        public WorkflowApiLoggingScope ExecuteSmartObjectStart<T>(string smartObjectName, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) => StepStart<T>(caller, $"Execute {smartObjectName}.{methodName}");
        public void ExecuteSmartObjectStop(WorkflowApiLoggingScope scope, int count) => StepStop(scope, $"{count} items returned");
        public WorkflowApiLoggingScope AccessTaskStart<T>(string serialNumber, string action, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) => StepStart<T>(caller, $"{action} task {serialNumber}");
        public void AccessTaskStop(WorkflowApiLoggingScope scope) => StepStop(scope, "Task done");
        public WorkflowApiLoggingScope AccessTaskListStart<T>(string platform, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) => StepStart<T>(caller, $"Open task list ({platform})");
        public void AccessTaskListStop(WorkflowApiLoggingScope scope, int count) => StepStop(scope, $"{count} tasks");
        public WorkflowApiLoggingScope GetProcessListStart<T>([System.Runtime.CompilerServices.CallerMemberName] string caller = null) => StepStart<T>(caller, "Get workflows");
        public void GetProcessListStop(WorkflowApiLoggingScope scope, int count) => StepStop(scope, $"{count} workflows");
        public WorkflowApiLoggingScope CreateProcessInstanceStart<T>(int id, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) => StepStart<T>(caller, $"Create instance of workflow {id}");
        public void CreateProcessInstanceStop(WorkflowApiLoggingScope scope, bool success, string processName, int processInstanceID) => StepStop(scope, $"Instance {processInstanceID} of {processName} {(success ? "created" : "not created")}");
        public WorkflowApiLoggingScope StartProcessInstanceStart<T>(int id, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) => StepStart<T>(caller, $"Start instance {id}");
        public void StartProcessInstanceStop(WorkflowApiLoggingScope scope, bool success) => StepStop(scope, success ? "Started" : "Not started");
    }

    /// <summary>
    /// A mutable struct, so Start must be called on the same variable that is later disposed; a
    /// copy taken before Start keeps empty IDs. Dispose sets the thread's activity ID back to the
    /// one saved by Start.
    /// </summary>
    public struct WorkflowApiLoggingScope : IDisposable
    {
        public Guid ActivityID { get; private set; }
        public Guid PreviousActivityID { get; private set; }
        public string Caller { get; private set; }

        public void Start<T>(string caller)
        {
            // Example: Start with T as LoggingMessageHandler and caller SendAsync sets Caller to
            // LoggingMessageHandler.SendAsync; a null caller leaves just the type name.
            Caller = typeof(T).Name;
            if (null != caller) Caller += '.' + caller;
            ActivityID = Guid.NewGuid();
            // The current ID is saved before the new one is set, so Dispose can return the thread
            // to it.
            PreviousActivityID = EventSource.CurrentThreadActivityId;
            EventSource.SetCurrentThreadActivityId(ActivityID);
        }

        public void Dispose() => EventSource.SetCurrentThreadActivityId(PreviousActivityID);
    }
}
