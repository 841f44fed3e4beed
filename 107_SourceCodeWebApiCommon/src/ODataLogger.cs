/*
 * Emits ETW start and stop events around each OData request through an EventSource, tagged with
 * the environment ID and the requesting user. ExecuteRequestStart creates a scope with a fresh
 * activity ID, sets it on the current thread, then writes the start event. ExecuteRequestStop must
 * receive that same scope; it writes the stop event with the payload size and restores the
 * thread's previous activity ID. The EventSource is a single static instance shared by all
 * loggers, and events are written only when a listener has enabled it.
 */
using System;
using System.Diagnostics.Tracing;
using SourceCode.Security.Web;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common
{
	public interface IODataLogger
	{
		Guid EnvironmentID { get; }
		ODataLoggingScope ExecuteRequestStart(string endPointUrl, string httpMethodType);

		void ExecuteRequestStop(ODataLoggingScope scope, long payLoadSize);
	}
}

namespace SourceCode.Web.Api.Common.Logging
{
	public class ODataLogger : IODataLogger
	{
		private string _user;
		private const string ODataResource = "SourceCode.Web.Api.Common.Properties.Resources";

		#region Internal Classes

		/// <summary>
		/// Event and task identifiers come from the nested constants. The number passed to
		/// WriteEvent in each event method must equal the ID in its Event attribute, or the
		/// generated manifest will not match.
		/// </summary>
		[EventSource(LocalizationResources = ODataResource, Name = ODataProvider)]
		internal sealed class NestedETWODataServiceLogger : EventSource
		{

			private static class EventIds
			{
				public const int RequestStart = 1;
				public const int RequestStop = 2;
			}

			public static class Tasks
			{
				public const EventTask ExecuteRequest = (EventTask)1;
			}

			#region Methods
			/// <summary>
			/// Event: KOdataRequestStart
			/// </summary>
			[Event(EventIds.RequestStart, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.ExecuteRequest, Keywords = EventKeywords.None, Level = EventLevel.Informational)]
			private void ExecuteRequestStart(Guid EnvironmentID, string RequestedBy, string EndPointUrl, string HTTPMethodType)
			{
				WriteEvent(EventIds.RequestStart, EnvironmentID, RequestedBy, EndPointUrl, HTTPMethodType);
			}

			/// <summary/>
			[NonEvent]
			public void ExecuteRequestStart(Guid environmentId, string requestedBy, string endPointUrl, string httpMethodType, Guid activityId)
			{
				// IsEnabled skips both the activity switch and the write when no listener is
				// attached.
				if (IsEnabled())
				{
					SetCurrentThreadActivityId(activityId);
					ExecuteRequestStart(environmentId, requestedBy, endPointUrl, httpMethodType);
				}
			}

			/// <summary>
			/// Event: KOdataRequestStop
			/// </summary>
			[Event(EventIds.RequestStop, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.ExecuteRequest, Level = EventLevel.Informational)]
			private void ExecuteRequestStop(Guid EnvironmentID, long PayloadSize)
			{
				WriteEvent(EventIds.RequestStop, EnvironmentID, PayloadSize);
			}

			/// <summary/>
			[NonEvent]
			internal void ExecuteRequestStop(Guid environmentId, long payLoadSize, Guid activityId)
			{
				if (IsEnabled())
				{
					SetCurrentThreadActivityId(activityId);
					ExecuteRequestStop(environmentId, payLoadSize);
				}
			}
			#endregion Methods
		}
		#endregion Internal Classes

		#region Provider Constants

		// Provider Name
		internal const string ODataProvider = "SourceCode-SmartObjects-ODataService";

		#endregion  // Provider Constants

		/// <summary>
		/// The label and user ID of the current identity are cached in _user on first use. The
		/// anonymous text is returned without caching, so a later call made with an identity
		/// present still picks that identity up.
		/// </summary>
		internal string User
		{
			get
			{
				K2AuthenticationIdentity k2AuthenticationIdentity = K2AuthenticationIdentity.GetCurrent();
				if (string.IsNullOrWhiteSpace(_user))
				{
					if (k2AuthenticationIdentity == null)
					{
						return Properties.Resources.AnonymousLogon;
					}
					_user = $"{k2AuthenticationIdentity.Label}:{k2AuthenticationIdentity.K2UserID}";
				}
				return _user;
			}
		}

		public ODataLogger(Guid environmentID)
		{
			EnvironmentID = environmentID;
		}

		public Guid EnvironmentID { get; }

		internal static NestedETWODataServiceLogger EtwLogger { get; } = new NestedETWODataServiceLogger();

		public ODataLoggingScope ExecuteRequestStart(string endPointUrl, string httpMethodType)
		{
			var scope = new ODataLoggingScope();
			scope.Start();

			EtwLogger.ExecuteRequestStart(EnvironmentID, User, endPointUrl, httpMethodType, scope.ActivityID);

			return scope;
		}

		public void ExecuteRequestStop(ODataLoggingScope scope, long payLoadSize)
		{
			EtwLogger.ExecuteRequestStop(EnvironmentID, payLoadSize, scope.ActivityID);
			scope.Complete();
		}
	}

	/// <summary>
	/// This is a struct, so the copy returned from ExecuteRequestStart carries both IDs through to
	/// ExecuteRequestStop. Start must run before the scope is passed on.
	/// </summary>
	public struct ODataLoggingScope
	{
		public Guid ActivityID { get; private set; }

		public Guid PreviousActivityID { get; private set; }

		public void Start()
		{
			ActivityID = Guid.NewGuid();
			PreviousActivityID = EventSource.CurrentThreadActivityId;
			EventSource.SetCurrentThreadActivityId(ActivityID);
		}

		internal void Complete()
		{
			EventSource.SetCurrentThreadActivityId(PreviousActivityID);
		}
	}
}
