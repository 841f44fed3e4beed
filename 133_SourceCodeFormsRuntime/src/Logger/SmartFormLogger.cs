/*
 * Writes start and stop trace events for form and view retrieval through one static EventSource,
 * and stamps each event with the environment Guid the logger was built with. A Start method
 * creates a scope, writes the start event under that scope's ActivityId and returns the scope. The
 * caller later hands the same scope to the matching Stop method, which writes the stop event under
 * that scope's ActivityId. Each public wrapper on the EventSource checks IsEnabled and sets the
 * thread's activity id before it writes.
 */
using System;
using System.Diagnostics.Tracing;

namespace SourceCode.Forms.Runtime.Logger
{
    class SmartFormLogger : ISmartFormLogger
    {
        /// <summary>
        /// Resource base name that the EventSource attribute uses to look up localized event names
        /// and messages.
        /// </summary>
        public const string FormsResources = "SourceCode.Forms.Runtime.Properties.Resources";
        public const string ProviderName = "SourceCode-SmartForms";

        #region EventSource

        /// <summary>
        /// Listeners turn this provider on by the name given here, which is the same text as
        /// ProviderName.
        /// </summary>
        [EventSource(Name = "SourceCode-SmartForms",LocalizationResources = FormsResources)]
        internal sealed class NestedETWSmartFormLogger : EventSource
        {
            #region Tasks
            public static class Tasks
            {
                /// <summary>
                /// Form events share one task and view events share another, so each Start opcode
                /// can be paired with the Stop opcode in the same task.
                /// </summary>
                public const EventTask GetForm = (EventTask)0x3;
                public const EventTask GetView = (EventTask)0x4;
            }

            #endregion Tasks


            #region EventIDs
            /// <summary>
            /// Each ID must match both the Event attribute and the first WriteEvent argument of the
            /// same method.
            /// </summary>
            public static class EventIds
            {
                public const int GetFormStart = 0x1;
                public const int GetFormStop = 0x2;
                public const int GetViewStart = 0x3;
                public const int GetViewStop = 0x4;
            }
            #endregion EventIDs

            /// <summary>
            /// Method will WriteEvent for GetFormRuntimeStart
            /// to log start of fetching forms
            /// </summary> 
            [NonEvent]
            public void GetFormStart(Guid environmentID, int serverID, string requestedBy, Guid activityId)
            {
                // When no listener has enabled this source, the thread's activity id is left alone
                // and no payload is built.
                if (IsEnabled())
                {
                    // Setting the thread's activity id before writing tags the event with the
                    // scope's id. The start and stop events written for one scope then carry the
                    // same id.
                    SetCurrentThreadActivityId(activityId);
                    GetFormStart(environmentID, serverID, requestedBy);
                }
            }

            /// <summary>
            /// The [NonEvent] wrapper above stays out of the event manifest, and this private
            /// overload is the actual event. Its parameter order and types must match the
            /// WriteEvent arguments, because the payload is laid out by position.
            /// </summary>
            [Event(EventIds.GetFormStart, Task = Tasks.GetForm, Opcode = EventOpcode.Start)]
            void GetFormStart(Guid EnvironmentID, int ServerID, string RequestedBy)
            {
                WriteEvent(EventIds.GetFormStart, EnvironmentID, ServerID, RequestedBy);
            }

            /// <summary>
            /// Method will WriteEvent for GetFormRuntimeStop
            /// to log stop of fetching forms
            /// </summary> 
            [NonEvent]
            public void GetFormStop(Guid environmentID, Guid formID, string formName, bool isSystem, Guid activityId)
            {
                if (IsEnabled())
                {
                    SetCurrentThreadActivityId(activityId);
                    GetFormStop(environmentID, formID, formName, isSystem);
                }
            }

            /// <summary>
            /// Using the same task as the form start with the Stop opcode lets trace tools pair the
            /// two events into one duration.
            /// </summary>
            [Event(EventIds.GetFormStop, Task = Tasks.GetForm, Opcode = EventOpcode.Stop)]
            void GetFormStop(Guid EnvironmentID, Guid FormID, string FormName, bool IsSystem)
            {
                WriteEvent(EventIds.GetFormStop, EnvironmentID, FormID, FormName, IsSystem);
            }

            /// <summary>
            /// Method will WriteEvent for GetViewRuntimeStart
            /// to log start of fetching views
            /// </summary> 
            [NonEvent]
            public void GetViewStart(Guid environmentID, int serverID, string requestedBy, Guid activityId)
            {
                if (IsEnabled())
                {
                    SetCurrentThreadActivityId(activityId);
                    GetViewStart(environmentID, serverID, requestedBy);
                }
            }

            [Event(EventIds.GetViewStart, Task = Tasks.GetView, Opcode = EventOpcode.Start)]
            void GetViewStart(Guid EnvironmentID, int ServerID, string RequestedBy)
            {
                WriteEvent(EventIds.GetViewStart, EnvironmentID, ServerID, RequestedBy);
            }

            /// <summary>
            /// Method will WriteEvent for GetViewRuntimeStop
            /// to log stop of getting views
            /// </summary> 
            [NonEvent]
            public void GetViewStop(Guid environmentID, Guid viewID, string viewName, bool isSystem, Guid activityId)
            {
                if (IsEnabled())
                {
                    SetCurrentThreadActivityId(activityId);
                    GetViewStop(environmentID, viewID, viewName, isSystem);
                }
            }

            [Event(EventIds.GetViewStop, Task = Tasks.GetView, Opcode = EventOpcode.Stop)]
            void GetViewStop(Guid EnvironmentID, Guid ViewID, string ViewName, bool IsSystem)
            {
                WriteEvent(EventIds.GetViewStop, EnvironmentID, ViewID, ViewName, IsSystem);
            }

        }
        #endregion EventSource

        /// <summary>
        /// A single EventSource instance is shared by every SmartFormLogger, whatever its
        /// environment Guid.
        /// </summary>
        internal static NestedETWSmartFormLogger EtwLogger { get; } = new NestedETWSmartFormLogger();

        public Guid EnvironmentGuid { get; }

        public SmartFormLogger(Guid environmentGuid)
        {
            EnvironmentGuid = environmentGuid;
        }

        public FormLoggingScope GetFormStart(int serverId, string requestedBy)
        {
            var formLoggingScope = new FormLoggingScope();

            // The new scope's ActivityId becomes the correlation id for the start event. The same
            // scope object must later reach GetFormStop so the stop event is tagged with its id
            // too.
            EtwLogger.GetFormStart(EnvironmentGuid, serverId, requestedBy, formLoggingScope.ActivityId);
            formLoggingScope.Cleanup();
            return formLoggingScope;
        }

        public void GetFormStop(FormLoggingScope formLoggingScope, Guid formId, string formName, bool isSystem)
        {
            // When the source is disabled nothing is written, but Cleanup on the scope still runs.
            EtwLogger.GetFormStop(EnvironmentGuid, formId, formName, isSystem, formLoggingScope.ActivityId);
            formLoggingScope.Cleanup();
        }

        public ViewLoggingScope GetViewStart(int serverId, string requestedBy)
        {
            var mutliTenantScope = new ViewLoggingScope();

            // Works like GetFormStart, but uses the view task and event IDs.
            EtwLogger.GetViewStart(EnvironmentGuid, serverId, requestedBy, mutliTenantScope.ActivityId);
            mutliTenantScope.Cleanup();
            return mutliTenantScope;
        }

        public void GetViewStop(ViewLoggingScope viewLoggingScope, Guid viewId, string viewName, bool isSystem)
        {
            // The ActivityId is read from the scope the caller passes in, so that scope must be
            // the one GetViewStart returned.
            EtwLogger.GetViewStop(EnvironmentGuid, viewId, viewName, isSystem, viewLoggingScope.ActivityId);
            viewLoggingScope.Cleanup();
        }
    }
}
