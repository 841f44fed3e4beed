using System;
using System.Diagnostics.Tracing;

namespace SourceCode.Data.Logging
{
	/// <summary>
	/// This logging provider provides logging for any operations that may try to recover from transient failures, including the the transient lopping
	/// implementations, and Retriers.
	/// </summary>
	internal class DataLoggingProvider : IDataLoggingProvider
	{
		private const string DacLoggerName = "SourceCode-Data";
		private const string DacLoggerResource = "SourceCode.Data.Logging.LoggingResources";

		/// <summary>
		/// EventSource derives this GUID from the Name given in the EventSource attribute, not from
		/// the type name. Renaming the source changes the GUID, and every session that enables the
		/// provider by GUID would then need the new value.
		/// </summary>
		public static Guid ProviderGuid => EventSource.GetGuid(typeof(NestedETWDacLogger));

		/// <summary>
		/// This is the single logger instance for the process. A second EventSource with the same
		/// name would compete for the same provider registration, so all events go through this
		/// property.
		/// </summary>
		internal static NestedETWDacLogger EtwLogger { get; } = new NestedETWDacLogger();

		/// <summary>
		/// Starts an activity for the data access connection including encompassed connection
		/// </summary>
		/// <param name="connectionType">The type of the connection.</param>
		/// <param name="useThreadUserForConnection">if set to <c>true</c> [use thread user for connection].</param>
		/// <param name="connectionStringName">Name of the connection string.</param>
		/// <returns>An ActivityScope for the DAC connection</returns>
		public ActivityScope DacScopeStart(string connectionType, bool useThreadUserForConnection, string connectionStringName)
		{
			// Nothing is written here unless a session has the Structural keyword enabled at
			// Informational level. The returned scope is still created with whatever activity id
			// the thread currently has.
			EtwLogger.DacScopeStart(connectionType, useThreadUserForConnection, connectionStringName);
			// The activity id is read only after the Start event has been written. Writing an
			// event with the Start opcode is what lets EventSource set up the new activity on this
			// thread, so reading the id first would record the caller's activity instead. The Stop
			// method given here runs when the scope is closed.
			return new ActivityScope(DacScopeStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops the DAC activity.
		/// </summary>
		/// <param name="scope">The scope that was started for the DAC.</param>
		public void DacScopeStop(ActivityScope scope)
		{
			// The Stop event is written while the scope returned by Resume is open. This ties it
			// to the activity id captured at start, even when the scope is closed on another
			// thread. Disposing the resumed scope ends that before this method returns.
			using (scope.Resume())
			{
				EtwLogger.DacScopeStop();
			}
		}

		/// <summary>
		/// Starts a transient loop activity to capture retries.
		/// </summary>
		/// <returns>A Scope for the transient activity.</returns>
		public ActivityScope TransientLoopStart()
		{
			EtwLogger.TransientLoopStart();
			// Transient failures logged while this loop scope is current are grouped under it,
			// because TransientFailure shares the TransientLoop task.
			return new ActivityScope(TransientLoopStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops the transient loop activity.
		/// </summary>
		/// <param name="scope">The scope started to capture the transient activity.</param>
		public void TransientLoopStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.TransientLoopStop();
			}
		}

		/// <summary>
		/// Stars an open connection activity.
		/// </summary>
		/// <returns>An ActivitScope to capture the open connection activity.</returns>
		public ActivityScope ConnectionOpenStart()
		{
			EtwLogger.ConnectionOpenStart();
			return new ActivityScope(ConnectionOpenStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops an open connection activity.  If the connection cannot be opened,
		/// the error thrown should decide how to capture that event instead.  
		/// </summary>
		/// <param name="scope">The scope started to capture this open connection activity.</param>
		public void ConnectionOpenStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.ConnectionOpenStop();
			}
		}

		/// <summary>
		/// Starts a query data set activity. This query data set may result in multiple query activities performed against the databse.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>The scope of the query data set activity</returns>
		public ActivityScope QueryDataSetStart(string query)
		{
			// One data set activity can enclose several query activities. Because the events are
			// Recursive, the inner Start events do not close this one.
			EtwLogger.QueryDataSetStart(query);
			return new ActivityScope(QueryDataSetStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops the query data set activity.
		/// </summary>
		/// <param name="scope">The scope of the query data set activity being stopped.</param>
		public void QueryDataSetStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.QueryDataSetStop();
			}
		}

		/// <summary>
		/// Starts the query non query for capturing the activity for the nonquery.
		/// </summary>
		/// <returns>The scope of the non query activity recorded.</returns>
		public ActivityScope QueryNonQueryStart(string query)
		{
			EtwLogger.QueryNonQueryStart(query);
			return new ActivityScope(QueryNonQueryStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops the query non query activity.
		/// </summary>
		/// <param name="scope">The scope of the activity.</param>
		public void QueryNonQueryStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.QueryNonQueryStop();
			}
		}

		/// <summary>
		/// Starts the query reader used to capture the activity of calling query against the database.
		/// </summary>
		/// <returns> The scope of the query reader activity.</returns>
		public ActivityScope QueryReaderStart(string query)
		{
			EtwLogger.QueryReaderStart(query);
			return new ActivityScope(QueryReaderStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops the query reader used to capture the activity of calling query against the database.
		/// </summary>
		/// <param name="scope">The scope of the query reader activity.</param>
		public void QueryReaderStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.QueryReaderStop();
			}
		}

		/// <summary>
		/// Starts the query the query scalar activity.  
		/// </summary>
		/// <returns>The activity scope for the query scalar.</returns>
		public ActivityScope QueryScalarStart(string query)
		{
			EtwLogger.QueryScalarStart(query);
			return new ActivityScope(QueryScalarStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops the query the query scalar activity.  
		/// </summary>
		/// <param name="scope">The activity scope for the query scalar.</param>
		public void QueryScalarStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.QueryScalarStop();
			}
		}

		/// <summary>
		/// Starts a query stream activity.  Stream is typically used for writing parameters to the database for a stored procedure.
		/// </summary>
		/// <returns>An activity scope for the query stream.</returns>
		public ActivityScope QueryStreamStart(string query)
		{
			EtwLogger.QueryStreamStart(query);
			return new ActivityScope(QueryStreamStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops the query stream activity.  Stream is typically used for writing parameters to the database for a stored procedure.
		/// </summary>
		/// <param name="scope">An activity scope for the query stream.</param>
		public void QueryStreamStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.QueryStreamStop();
			}
		}

		/// <summary>
		/// Starts a query text reader activity.  
		/// </summary>
		/// <returns>An ActivityScope for the QueryText Reader</returns>
		public ActivityScope QueryTextReaderStart(string query)
		{
			EtwLogger.QueryTextReaderStart(query);
			return new ActivityScope(QueryTextReaderStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops  a query text reader activity.  
		/// </summary>
		/// <param name="scope">The activity scope of the query  text reader activity.</param>
		public void QueryTextReaderStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.QueryTextReaderStop();
			}
		}

		/// <summary>
		/// Starts a query xml reader activity
		/// </summary>
		/// <returns>An ActivityScope for the query xml reader activity.</returns>
		public ActivityScope QueryXmlReaderStart(string query)
		{
			EtwLogger.QueryXmlReaderStart(query);
			return new ActivityScope(QueryXmlReaderStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops the query xml reader activity.
		/// </summary>
		/// <param name="scope">The scope for the activity being stopped.</param>
		public void QueryXmlReaderStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.QueryXmlReaderStop();
			}
		}

		/// <summary>
		/// Starts the transaction activity to capture transaction events.
		/// </summary>
		/// <param name="transactionOption">The transaction option.</param>
		/// <returns>An ActivityScope of the transaction event.</returns>
		public ActivityScope TransactionStart(AmbientTransactionOption transactionOption)
		{
			EtwLogger.TransactionStart(transactionOption);
			// The transaction scope is started the same way as the others, so commit and rollback
			// events written before it closes fall inside it when they run on the same thread.
			return new ActivityScope(TransactionStop)
			{
				ActivityId = EventSource.CurrentThreadActivityId
			};
		}

		/// <summary>
		/// Stops the transaction activity to capture the transaction event.
		/// </summary>
		/// <param name="scope">An ActivityScope of the transaction event.</param>
		public void TransactionStop(ActivityScope scope)
		{
			using (scope.Resume())
			{
				EtwLogger.TransactionStop();
			}
		}

		/// <summary>
		/// Captures the event that the transaction was committed.
		/// </summary>
		public void TransactionCommit()
		{
			// There is no scope to resume here, so the commit event belongs to the thread's
			// current activity, usually the open transaction scope.
			EtwLogger.TransactionCommit();
		}

		/// <summary>
		/// Captures the transaction has been rolled back.
		/// Because multiple connections (within the same transaction) may roll back at different time, this
		/// might be the initial rollback, or one of the later rollback attempts..
		/// </summary>
		public void TransactionRollback()
		{
			// Like commit, rollback is recorded in the thread's current activity. Several rollback
			// events can appear for one transaction.
			EtwLogger.TransactionRollback();
		}

		/// <summary>
		/// Logs the transient failure event.
		/// </summary>
		public void TransientFailure(string exception)
		{
			// The failure is written as the given string. Nothing here limits its length.
			EtwLogger.TransientFailure(exception);
		}

		/// <summary>
		/// Logs as a permanent failure event.
		/// </summary>
		public void PermanentFailure(string exception)
		{
			EtwLogger.PermanentFailure(exception);
		}

		/// <summary>
		/// See http://msdn.microsoft.com/en-us/library/system.diagnostics.tracing.eventsource.aspx
		/// </summary>
		[EventSource(Name = "SourceCode-Data", LocalizationResources = "SourceCode.Data.Logging.LoggingResources")]
		internal sealed class NestedETWDacLogger : EventSource
		{
			#region Constructors

			/// <summary>
			/// Initializes a new instance of the NestedETWDacLogger class.
			/// </summary>
			public NestedETWDacLogger()
			{ }

			#endregion

			#region Public Write Methods

			/// <summary>
			/// These ids are the event identities in the provider manifest, and trace consumers
			/// decode events by them. Each value must match both the Event attribute and the first
			/// argument to WriteEvent in the same method. An id must never be reused or renumbered
			/// once it has been shipped.
			/// </summary>
			public class EventIds
			{
				public const int DacScopeStart = 1; //In DataLoggingProvider.cs
				public const int DacScopeSend = 2; //In DataLoggingProvider.cs
				public const int DacScopeRecieve = 3; //In DataLoggingProvider.cs
				public const int DacScopeStop = 4; //In DataLoggingProvider.cs

				public const int TransientLoopStart = 5; //In DataLoggingProvider.cs
				public const int TransientLoopSend = 6; //In DataLoggingProvider.cs
				public const int TransientLoopReceive = 7; //In DataLoggingProvider.cs
				public const int TransientLoopStop = 8; //In DataLoggingProvider.cs
				public const int TransientFailure = 9; //In DataLoggingProvider.cs
				public const int PermanentFailure = 10; //In DataLoggingProvider.cs

				public const int ConnectionOpenStart = 11; //In DataLoggingProvider.cs
				public const int ConnectionOpenStop = 12; //In DataLoggingProvider.cs

				public const int QueryDataSetStart = 13; //In DataLoggingProvider.cs
				public const int QueryDataSetStop = 14; //In DataLoggingProvider.cs
				public const int QueryNonQueryStart = 15; //In DataLoggingProvider.cs
				public const int QueryNonQueryStop = 16; //In DataLoggingProvider.cs
				public const int QueryReaderStart = 17; //In DataLoggingProvider.cs
				public const int QueryReaderStop = 18; //In DataLoggingProvider.cs
				public const int QueryScalarStart = 19; //In DataLoggingProvider.cs
				public const int QueryScalarStop = 20; //In DataLoggingProvider.cs
				public const int QueryStreamStart = 21; //In DataLoggingProvider.cs
				public const int QueryStreamStop = 22; //In DataLoggingProvider.cs
				public const int QueryTextReaderStart = 23; //In DataLoggingProvider.cs
				public const int QueryTextReaderStop = 24; //In DataLoggingProvider.cs
				public const int QueryXmlReaderStart = 25; //In DataLoggingProvider.cs
				public const int QueryXmlReaderStop = 26; //In DataLoggingProvider.cs

				public const int TransactionStart = 27; //In DataLoggingProvider.cs
				public const int TransactionStop = 28; //In DataLoggingProvider.cs
				public const int TransactionCreate = 29; //In DataLoggingProvider.cs
				public const int TransactionCommit = 30; //In DataLoggingProvider.cs
				public const int TransactionRollback = 31; //In DataLoggingProvider.cs
			}

			/// <summary>
			/// Start and Stop events pair into one activity only when they share a Task. Each
			/// Start/Stop method pair below must therefore keep the same Task value.
			/// </summary>
			public class Tasks
			{
				/// <summary>
				/// Task values are manifest identities like the event ids. Renumbering one changes
				/// how existing traces are grouped.
				/// </summary>
				public const EventTask DacScope = (EventTask)1;
				public const EventTask OpenConnection = (EventTask)2;
				public const EventTask TransientLoop = (EventTask)3;
				public const EventTask Query = (EventTask)4;
				public const EventTask Transaction = (EventTask)5;
			}

			/// <summary>
			/// Keywords are bit flags that sessions combine with OR. Each new keyword must be a
			/// distinct power of two, so the next free value is 64.
			/// </summary>
			public class Keywords
			{
				public const EventKeywords Connection = (EventKeywords)1;
				public const EventKeywords Query = (EventKeywords)2;
				public const EventKeywords TransientRecovery = (EventKeywords)4;
				public const EventKeywords Structural = (EventKeywords)8;
				public const EventKeywords Profiling = (EventKeywords)16;
				public const EventKeywords Transaction = (EventKeywords)32;
			}

			/// <summary>
			/// Writes the DAC scope start event
			/// </summary>
			/// <param name="connectionType">Type of the connection.</param>
			/// <param name="useThreadUserForConnection">if set to <c>true</c> [use thread user for connection].</param>
			/// <param name="connectionStringName">Connection string.</param>
			[Event(EventIds.DacScopeStart, Level = EventLevel.Informational, Keywords = Keywords.Structural, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.DacScope, ActivityOptions = EventActivityOptions.Recursive)]
			public void DacScopeStart(string connectionType, bool useThreadUserForConnection, string connectionStringName)
			{
				// The IsEnabled check avoids building the argument array for this WriteEvent
				// overload when no session listens. The level and keyword checked must match the
				// Event attribute, or the event is skipped while a listener expects it.
				if (IsEnabled(EventLevel.Informational, Keywords.Structural))
					WriteEvent(EventIds.DacScopeStart, connectionType, useThreadUserForConnection, connectionStringName);
			}

			/// <summary>
			/// EventSource requires an event written with WriteEventWithRelatedActivityId to take a
			/// Guid named relatedActivityId as its first parameter. That is why the Send and
			/// Receive events have this signature.
			/// </summary>
			[Event(EventIds.DacScopeSend, Level = EventLevel.Informational, Keywords = Keywords.Structural, Channel = EventChannel.None, Opcode = EventOpcode.Send, Task = Tasks.DacScope, ActivityOptions = EventActivityOptions.Recursive)]
			public void DacScopeSend(Guid relatedActivityId)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Structural))
					WriteEventWithRelatedActivityId(EventIds.DacScopeSend, relatedActivityId);
			}

			[Event(EventIds.DacScopeRecieve, Level = EventLevel.Informational, Keywords = Keywords.Structural, Channel = EventChannel.None, Opcode = EventOpcode.Receive, Task = Tasks.DacScope, ActivityOptions = EventActivityOptions.Recursive)]
			public void DacScopeReceive(Guid relatedActivityId)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Structural))
					WriteEventWithRelatedActivityId(EventIds.DacScopeRecieve, relatedActivityId);
			}

			/// <summary>
			/// Writes the DAC scope stop event
			/// </summary>
			[Event(EventIds.DacScopeStop, Level = EventLevel.Informational, Keywords = Keywords.Structural, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.DacScope, ActivityOptions = EventActivityOptions.Recursive)]
			public void DacScopeStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Structural))
					WriteEvent(EventIds.DacScopeStop);
			}

			/// <summary>
			/// Writes the transient loop start event
			/// </summary>
			[Event(EventIds.TransientLoopStart, Level = EventLevel.Informational, Keywords = Keywords.TransientRecovery, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.TransientLoop, ActivityOptions = EventActivityOptions.Recursive)]
			public void TransientLoopStart()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.TransientRecovery))
					WriteEvent(EventIds.TransientLoopStart);
			}

			[Event(EventIds.TransientLoopSend, Level = EventLevel.Informational, Keywords = Keywords.TransientRecovery, Channel = EventChannel.None, Opcode = EventOpcode.Send, Task = Tasks.TransientLoop, ActivityOptions = EventActivityOptions.Recursive)]
			public void TransientLoopSend(Guid relatedActivityId)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.TransientRecovery))
					WriteEventWithRelatedActivityId(EventIds.TransientLoopSend, relatedActivityId);
			}
			/// <summary>
			/// Version 1 is part of this event's manifest entry. It must be raised again whenever
			/// the payload of this event changes, so consumers can tell the layouts apart.
			/// </summary>
			[Event(EventIds.TransientLoopReceive, Level = EventLevel.Informational, Keywords = Keywords.TransientRecovery, Version = 1, Channel = EventChannel.None, Opcode = EventOpcode.Receive, Task = Tasks.TransientLoop, ActivityOptions = EventActivityOptions.Recursive)]
			public void TransientLoopReceive(Guid relatedActivityId)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.TransientRecovery))
					WriteEventWithRelatedActivityId(EventIds.TransientLoopReceive, relatedActivityId);
			}

			/// <summary>
			/// Writes the transient loop stop event
			/// </summary>
			[Event(EventIds.TransientLoopStop, Level = EventLevel.Informational, Keywords = Keywords.TransientRecovery, Version = 1, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.TransientLoop, ActivityOptions = EventActivityOptions.Recursive)]
			public void TransientLoopStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.TransientRecovery))
					WriteEvent(EventIds.TransientLoopStop);
			}

			/// <summary>
			/// Writes the transient failure event
			/// </summary>
			[Event(EventIds.TransientFailure, Level = EventLevel.Warning, Keywords = Keywords.TransientRecovery, Channel = EventChannel.None, Opcode = EventOpcode.Info, Task = Tasks.TransientLoop, ActivityOptions = EventActivityOptions.Recursive)]
			public void TransientFailure(string exception)
			{
				// Transient failures are logged at Warning, so a session enabled at Warning or
				// higher sees them without the Informational loop start and stop events.
				if (IsEnabled(EventLevel.Warning, Keywords.TransientRecovery))
					WriteEvent(EventIds.TransientFailure, exception);
			}

			/// <summary>
			/// Writes the permanent failure event
			/// </summary>
			[Event(EventIds.PermanentFailure, Level = EventLevel.Error, Keywords = Keywords.TransientRecovery, Channel = EventChannel.None, Opcode = EventOpcode.Info, Task = Tasks.TransientLoop, ActivityOptions = EventActivityOptions.Recursive)]
			public void PermanentFailure(string exception)
			{
				// Permanent failures are logged at Error, the most severe level in this source. A
				// session enabled only for errors still receives them.
				if (IsEnabled(EventLevel.Error, Keywords.TransientRecovery))
					WriteEvent(EventIds.PermanentFailure, exception);
			}

			/// <summary>
			/// ActivityOptions Recursive allows an activity of this task to start while another of
			/// the same task is still open, as with nested queries or retries inside a connection
			/// scope. Without it, EventSource would end the outer activity.
			/// </summary>
			[Event(EventIds.ConnectionOpenStart, Level = EventLevel.Informational, Keywords = Keywords.Connection, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.OpenConnection, ActivityOptions = EventActivityOptions.Recursive)]
			public void ConnectionOpenStart()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Connection))
					WriteEvent(EventIds.ConnectionOpenStart);
			}

			/// <summary>
			/// Stop events also carry the Profiling keyword, so a session can collect only the stop
			/// events that close timed activities. Such a session sees the Stop events without the
			/// matching Start events.
			/// </summary>
			[Event(EventIds.ConnectionOpenStop, Level = EventLevel.Informational, Keywords = Keywords.Connection | Keywords.Profiling, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.OpenConnection, ActivityOptions = EventActivityOptions.Recursive)]
			public void ConnectionOpenStop()
			{
				// Either keyword alone is enough to write the event. This mirrors the combined
				// Keywords in the attribute, so a Profiling-only session is not filtered out here.
				if (IsEnabled(EventLevel.Informational, Keywords.Connection) || IsEnabled(EventLevel.Informational, Keywords.Profiling))
					WriteEvent(EventIds.ConnectionOpenStop);
			}

			/// <summary>
			/// The query text is written as the payload unchanged. Whatever the caller passes,
			/// including a null string, reaches every enabled listener.
			/// </summary>
			[Event(EventIds.QueryDataSetStart, Level = EventLevel.Informational, Keywords = Keywords.Query, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryDataSetStart(string query)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query))
					WriteEvent(EventIds.QueryDataSetStart, query);
			}

			[Event(EventIds.QueryDataSetStop, Level = EventLevel.Informational, Keywords = Keywords.Query | Keywords.Profiling, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryDataSetStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query) || IsEnabled(EventLevel.Informational, Keywords.Profiling))
					WriteEvent(EventIds.QueryDataSetStop);
			}

			[Event(EventIds.QueryNonQueryStart, Level = EventLevel.Informational, Keywords = Keywords.Query, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryNonQueryStart(string query)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query))
					WriteEvent(EventIds.QueryNonQueryStart, query);
			}

			[Event(EventIds.QueryNonQueryStop, Level = EventLevel.Informational, Keywords = Keywords.Query | Keywords.Profiling, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryNonQueryStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query) || IsEnabled(EventLevel.Informational, Keywords.Profiling))
					WriteEvent(EventIds.QueryNonQueryStop);
			}

			[Event(EventIds.QueryReaderStart, Level = EventLevel.Informational, Keywords = Keywords.Query, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryReaderStart(string query)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query))
					WriteEvent(EventIds.QueryReaderStart, query);
			}

			[Event(EventIds.QueryReaderStop, Level = EventLevel.Informational, Keywords = Keywords.Query | Keywords.Profiling, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryReaderStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query) || IsEnabled(EventLevel.Informational, Keywords.Profiling))
					WriteEvent(EventIds.QueryReaderStop);
			}

			[Event(EventIds.QueryScalarStart, Level = EventLevel.Informational, Keywords = Keywords.Query, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryScalarStart(string query)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query))
					WriteEvent(EventIds.QueryScalarStart, query);
			}

			[Event(EventIds.QueryScalarStop, Level = EventLevel.Informational, Keywords = Keywords.Query | Keywords.Profiling, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryScalarStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query) || IsEnabled(EventLevel.Informational, Keywords.Profiling))
					WriteEvent(EventIds.QueryScalarStop);
			}

			[Event(EventIds.QueryStreamStart, Level = EventLevel.Informational, Keywords = Keywords.Query, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryStreamStart(string query)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query))
					WriteEvent(EventIds.QueryStreamStart, query);
			}

			[Event(EventIds.QueryStreamStop, Level = EventLevel.Informational, Keywords = Keywords.Query | Keywords.Profiling, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryStreamStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query) || IsEnabled(EventLevel.Informational, Keywords.Profiling))
					WriteEvent(EventIds.QueryStreamStop);
			}

			[Event(EventIds.QueryTextReaderStart, Level = EventLevel.Informational, Keywords = Keywords.Query, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryTextReaderStart(string query)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query))
					WriteEvent(EventIds.QueryTextReaderStart, query);
			}

			[Event(EventIds.QueryTextReaderStop, Level = EventLevel.Informational, Keywords = Keywords.Query | Keywords.Profiling, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryTextReaderStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query) || IsEnabled(EventLevel.Informational, Keywords.Profiling))
					WriteEvent(EventIds.QueryTextReaderStop);
			}

			[Event(EventIds.QueryXmlReaderStart, Level = EventLevel.Informational, Keywords = Keywords.Query, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryXmlReaderStart(string query)
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query))
					WriteEvent(EventIds.QueryXmlReaderStart, query);
			}

			[Event(EventIds.QueryXmlReaderStop, Level = EventLevel.Informational, Keywords = Keywords.Query | Keywords.Profiling, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.Query, ActivityOptions = EventActivityOptions.Recursive)]
			public void QueryXmlReaderStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Query) || IsEnabled(EventLevel.Informational, Keywords.Profiling))
					WriteEvent(EventIds.QueryXmlReaderStop);
			}

			[Event(EventIds.TransactionStart, Level = EventLevel.Informational, Keywords = Keywords.Transaction, Channel = EventChannel.None, Opcode = EventOpcode.Start, Task = Tasks.Transaction, ActivityOptions = EventActivityOptions.Recursive)]
			public void TransactionStart(AmbientTransactionOption transactionOption)
			{
				// The enum value is written through the object-array overload of WriteEvent.
				// EventSource records its underlying integer value in the payload.
				if (IsEnabled(EventLevel.Informational, Keywords.Transaction))
					WriteEvent(EventIds.TransactionStart, transactionOption);
			}

			[Event(EventIds.TransactionStop, Level = EventLevel.Informational, Keywords = Keywords.Transaction, Channel = EventChannel.None, Opcode = EventOpcode.Stop, Task = Tasks.Transaction, ActivityOptions = EventActivityOptions.Recursive)]
			public void TransactionStop()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Transaction))
					WriteEvent(EventIds.TransactionStop);
			}

			/// <summary>
			/// Commit carries the Info opcode and opens no activity. It appears inside whichever
			/// activity is current on the calling thread.
			/// </summary>
			[Event(EventIds.TransactionCommit, Level = EventLevel.Informational, Keywords = Keywords.Transaction, Channel = EventChannel.None, Opcode = EventOpcode.Info, Task = Tasks.Transaction, ActivityOptions = EventActivityOptions.Recursive)]
			public void TransactionCommit()
			{
				if (IsEnabled(EventLevel.Informational, Keywords.Transaction))
					WriteEvent(EventIds.TransactionCommit);
			}

			[Event(EventIds.TransactionRollback, Level = EventLevel.Informational, Keywords = Keywords.Transaction, Channel = EventChannel.None, Opcode = EventOpcode.Info, Task = Tasks.Transaction, ActivityOptions = EventActivityOptions.Recursive)]
			public void TransactionRollback()
			{
				// Because multiple connections (within the same transaction) may roll back at different time, this
				// might be the initial rollback, or one of the later rollback attempts.
				if (IsEnabled(EventLevel.Informational, Keywords.Transaction))
					WriteEvent(EventIds.TransactionRollback);
			}

			#endregion
		}
	}
}
