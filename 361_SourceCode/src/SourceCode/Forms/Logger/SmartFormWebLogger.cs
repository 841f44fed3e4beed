using SourceCode.Forms.AppFramework;
using System;
using System.Diagnostics.Tracing;

namespace SourceCode.Forms.Logger
{
	/// <summary>
	/// Writes form and view request start and stop events, each pair tied by the scope's activity
	/// id.
	/// </summary>
	internal class SmartFormWebLogger : ISmartFormWebLogger
	{
		public const string FormsResources = "SourceCode.Forms.Properties.Resources";
		public const string LoggingScopeCollection = "LoggingScopeCollection";

		public const string ProviderName = "SourceCode-SmartForms-Web";

		internal static NestedETWSmartFormLogger EtwLogger { get; } = new NestedETWSmartFormLogger();

		public SmartFormWebLogger()
		{
		}

		/// <summary>
		/// Logs the start of a Form request, also creates a logging scope.
		/// </summary>
		/// <param name="formId">Form which is being requested.</param>
		/// <param name="formName">Name of the form that was requested.</param>
		/// <param name="isSystem">Flag to determine whether or not the form is a system form.</param>
		/// <param name="clientOrigin">The source of the request (Controller/Written API/Browser).</param>
		/// <returns>Instance of FormLoggingScope.</returns>
		public FormLoggingScope RequestFormStart(string requestedBy, Guid formId, string formName, bool isSystem, string clientOrigin)
		{
			// tracking the activity pair is necessary as the underlying 
			// plumbing does not do so and therfore ends up merging 
			// all the nested activity from other form and view requests 
			// leading to Activity IDs being reused for nested 
			// but independent requests!
			var scope = new FormLoggingScope(formName);

			// The id is passed explicitly because the thread's own id is restored by Cleanup right
			// after; the Stop call relies on this same scope id.
			EtwLogger.RequestFormStart(RuntimeXMLDefinition.EnvironmentGuid, requestedBy, formId, formName, isSystem, clientOrigin, scope.ActivityId);

			// reset thread ActivityId as works around issue with nested request tracking above and restsharp and other async framework usage
			scope.Cleanup();

			// The caller must pass this scope to RequestFormStop so the stop event carries the
			// start's activity id.
			return scope;
		}

		/// <summary>
		/// A null scope throws here. Cleanup restores the id saved when the scope was created, as
		/// the start call already did once.
		/// </summary>
		public void RequestFormStop(FormLoggingScope scope)
		{
			var environmentId = RuntimeXMLDefinition.EnvironmentGuid;

			EtwLogger.RequestFormStop(environmentId, scope.ActivityId);

			// reset thread ActivityId as works around issue with nested request tracking above and restsharp and other async framework usage
			scope.Cleanup();
		}

		/// <summary>
		/// Logs the start of a View request, also creates a logging scope.
		/// </summary>
		/// <param name="viewId">ID of the requested view.</param>
		/// <param name="viewName">Name of the view that was requested.</param>
		/// <param name="isSystem">Flag to determine whether or not the view is a system view.</param>
		/// <param name="clientOrigin">The source of the request (Controller/Written API/Browser).</param>
		/// <returns>Instance of ViewLoggingScope.</returns>
		public ViewLoggingScope RequestViewStart(string requestedBy, Guid viewId, string viewName, bool isSystem, string clientOrigin)
		{
			// tracking the activity pair is necessary as the underlying 
			// plumping does not do so and therfore ends up merging 
			// all the nested activity from other form and view requests 
			// leading to Activity IDs being reused for nested 
			// but independent requests!
			var scope = new ViewLoggingScope(viewName);

			// The id is passed explicitly because the thread's own id is restored by Cleanup right
			// after; the Stop call relies on this same scope id.
			EtwLogger.RequestViewStart(RuntimeXMLDefinition.EnvironmentGuid, requestedBy, viewId, viewName, isSystem, clientOrigin, scope.ActivityId);

			// reset thread ActivityId as works around issue with nested request tracking above and restsharp and other async framework usage
			scope.Cleanup();

			// The caller must pass this scope to RequestViewStop so the stop event carries the
			// start's activity id.
			return scope;
		}

		/// <summary>
		/// A null scope throws here. Cleanup restores the id saved when the scope was created.
		/// </summary>
		public void RequestViewStop(ViewLoggingScope scope)
		{
			var environmentId = RuntimeXMLDefinition.EnvironmentGuid;

			EtwLogger.RequestViewStop(environmentId, scope.ActivityId);

			// reset thread ActivityId as works around issue with nested request tracking above and restsharp and other async framework usage
			scope.Cleanup();
		}

		/// <summary>
		/// Event source for form and view requests. Each event is wrapped by a non-event method with a unique name,
		/// so that the event contract (its name and parameters) can be versioned without breaking existing listeners.
		/// </summary>
		[EventSource(Name = ProviderName, LocalizationResources = FormsResources)]
		internal sealed class NestedETWSmartFormLogger : EventSource
		{
			/// <summary>
			/// Event ids and task numbers are the contract listeners decode by; changing or reusing
			/// one breaks existing consumers.
			/// </summary>
			public static class EventIds
			{
				public const int RequestFormStart = 1;
				public const int RequestFormStop = 2;
				public const int RequestViewStart = 3;
				public const int RequestViewStop = 4;
			}

			public static class Tasks
			{
				public const EventTask RequestForm = (EventTask)1;
				public const EventTask RequestView = (EventTask)2;
			}

			/// <summary>
			/// Sets the thread activity id to the scope's before writing, so the event is tagged
			/// with it. That id stays on the thread until the caller's Cleanup restores the earlier
			/// one.
			/// </summary>
			[NonEvent]
			public void RequestFormStart(Guid environmentID, string requestedBy, Guid formId, string formName, bool isSystem, string clientOrigin, Guid activityId)
			{
				// check for enabled events first to improve possible performance
				if (!IsEnabled()) { return; }

				EventSource.SetCurrentThreadActivityId(activityId);
				this.RequestFormStart(environmentID, requestedBy, formId, formName, isSystem, clientOrigin);
			}

			[NonEvent]
			public void RequestFormStop(Guid environmentID, Guid activityId)
			{
				// check for enabled events first to improve possible performance
				if (!IsEnabled()) { return; }

				EventSource.SetCurrentThreadActivityId(activityId);
				this.RequestFormStop(environmentID);
			}

			[NonEvent]
			public void RequestViewStart(Guid environmentID, string requestedBy, Guid viewId, string viewName, bool isSystem, string clientOrigin, Guid activityId)
			{
				// check for enabled events first to improve possible performance
				if (!IsEnabled()) { return; }

				EventSource.SetCurrentThreadActivityId(activityId);
				this.RequestViewStart(environmentID, requestedBy, viewId, viewName, isSystem, clientOrigin);
			}

			[NonEvent]
			public void RequestViewStop(Guid environmentID, Guid activityId)
			{
				// check for enabled events first to improve possible performance
				if (!IsEnabled()) { return; }

				EventSource.SetCurrentThreadActivityId(activityId);
				this.RequestViewStop(environmentID);
			}

			/// <summary>
			/// Payload is mapped by position, so parameter order must match the WriteEvent
			/// arguments. Start and Stop share a Task so they pair into one activity; Recursive
			/// allows nested starts of the same task.
			/// </summary>
			[Event(eventId: EventIds.RequestFormStart, ActivityOptions = EventActivityOptions.Recursive, Channel = EventChannel.None, Task = Tasks.RequestForm, Keywords = EventKeywords.None, Level = EventLevel.Informational, Opcode = EventOpcode.Start)]
			private void RequestFormStart(Guid EnvironmentID, string RequestedBy, Guid FormID, string FormName, bool IsSystem, string ClientOrigin)
			{
				WriteEvent(EventIds.RequestFormStart, EnvironmentID, RequestedBy, FormID, FormName, IsSystem, ClientOrigin);
			}

			/// <summary>
			/// The stop carries only the environment id; it is matched to its start through the
			/// thread activity id set by the wrapper.
			/// </summary>
			[Event(eventId: EventIds.RequestFormStop, ActivityOptions = EventActivityOptions.Recursive, Channel = EventChannel.None, Task = Tasks.RequestForm, Level = EventLevel.Informational, Opcode = EventOpcode.Stop)]
			private void RequestFormStop(Guid EnvironmentID)
			{
				WriteEvent(EventIds.RequestFormStop, EnvironmentID);
			}

			[Event(eventId: EventIds.RequestViewStart, ActivityOptions = EventActivityOptions.Recursive, Channel = EventChannel.None, Task = Tasks.RequestView, Keywords = EventKeywords.None, Level = EventLevel.Informational, Opcode = EventOpcode.Start)]
			private void RequestViewStart(Guid EnvironmentID, string RequestedBy, Guid ViewID, string ViewName, bool IsSystem, string ClientOrigin)
			{
				WriteEvent(EventIds.RequestViewStart, EnvironmentID, RequestedBy, ViewID, ViewName, IsSystem, ClientOrigin);
			}

			[Event(eventId: EventIds.RequestViewStop, ActivityOptions = EventActivityOptions.Recursive, Channel = EventChannel.None, Task = Tasks.RequestView, Level = EventLevel.Informational, Opcode = EventOpcode.Stop)]
			private void RequestViewStop(Guid EnvironmentID)
			{
				WriteEvent(EventIds.RequestViewStop, EnvironmentID);
			}
		}
	}
}
