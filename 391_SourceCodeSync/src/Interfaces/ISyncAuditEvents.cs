/*
 * Pairs each life-cycle event of a sync (active, progress, complete, cancel and fail) with a
 * method that has the matching name. Every On method except OnSyncActive has an overload that also
 * takes an ISyncResult, and the event args types expose that result.
 */
using System;

namespace SourceCode.Sync.Interfaces
{
	public interface ISyncAuditEvents
	{
		event EventHandler<ISyncAuditStartEventArgs> SyncActive;
		event EventHandler<ISyncAuditProgressUpdateEventArgs> SyncProgressUpdate;
		event EventHandler<ISyncAuditCompleteEventArgs> SyncComplete;
		event EventHandler<ISyncAuditCancelEventArgs> SyncCancel;
		event EventHandler<ISyncAuditFailEventArgs> SyncFail;

		void OnSyncActive();

		void OnSyncProgressUpdate(string message);

		void OnSyncProgressUpdate(string message, ISyncResult syncResult);

		void OnSyncComplete();

		void OnSyncComplete(ISyncResult syncResult);

		void OnSyncCancel();

		void OnSyncCancel(ISyncResult syncResult);

		/// <summary>
		/// The fail overloads take the exception behind the failure, which ISyncAuditFailEventArgs
		/// exposes as Exception.
		/// </summary>
		void OnSyncFail(Exception exception);

		void OnSyncFail(Exception exception, ISyncResult syncResult);
	}
}
