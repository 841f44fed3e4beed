using SourceCode.Sync.Interfaces;
using System;

namespace SourceCode.Sync
{
    /// <summary />
    public sealed class SyncAuditEvents : ISyncAuditEvents
    {
        /// <summary>
        /// Called when the audit event passes a sync active event.
        /// </summary>
        public event EventHandler<ISyncAuditStartEventArgs> SyncActive;

        /// <summary>
        /// Called when the audit event passes a sync progress update event.
        /// </summary>
        public event EventHandler<ISyncAuditProgressUpdateEventArgs> SyncProgressUpdate;

        /// <summary>
        /// Called when the audit event passes a sync complete event.
        /// </summary>
        public event EventHandler<ISyncAuditCompleteEventArgs> SyncComplete;

        /// <summary>
        /// Called when the audit event passes a sync cancel event.
        /// </summary>
        public event EventHandler<ISyncAuditCancelEventArgs> SyncCancel;

        /// <summary>
        /// Called when the audit event passes a sync fail event.
        /// </summary>
        public event EventHandler<ISyncAuditFailEventArgs> SyncFail;

        /// <summary>
        /// Triggers the <see cref="SyncActive"/> event.
        /// </summary>
        public void OnSyncActive()
        {
            // Handlers run on the calling thread, and an exception in a handler reaches the caller
            // of the On method.
            SyncActive?.Invoke(this, new SyncAuditStartEventArgs());
        }

        /// <summary>
        /// Triggers the <see cref="SyncCancel"/> event.
        /// </summary>
        public void OnSyncCancel()
        {
            SyncCancel?.Invoke(this, new SyncAuditCancelEventArgs());
        }

        /// <summary>
        /// Triggers the <see cref="SyncCancel"/> event.
        /// </summary>
        public void OnSyncCancel(ISyncResult syncResult)
        {
            // The result is optional; handlers should allow SyncResult to be null, since the
            // parameterless overload leaves it unset.
            SyncCancel?.Invoke(this, new SyncAuditCancelEventArgs { SyncResult = syncResult });
        }

        /// <summary>
        /// Triggers the <see cref="SyncComplete"/> event.
        /// </summary>
        public void OnSyncComplete()
        {
            SyncComplete?.Invoke(this, new SyncAuditCompleteEventArgs());
        }

        /// <summary>
        /// Triggers the <see cref="SyncComplete"/> event.
        /// </summary>
        public void OnSyncComplete(ISyncResult syncResult)
        {
            // Each call builds new event args, so handlers never share an instance between raises.
            SyncComplete?.Invoke(this, new SyncAuditCompleteEventArgs { SyncResult = syncResult });
        }

        /// <summary>
        /// Triggers the <see cref="SyncFail"/> event.
        /// </summary>
        public void OnSyncFail(Exception exception)
        {
            // The exception is passed through without being thrown; raising this event does not
            // stop the caller.
            SyncFail?.Invoke(this, new SyncAuditFailEventArgs { Exception = exception });
        }

        /// <summary>
        /// Triggers the <see cref="SyncFail"/> event.
        /// </summary>
        public void OnSyncFail(Exception exception, ISyncResult syncResult)
        {
            SyncFail?.Invoke(this, new SyncAuditFailEventArgs { Exception = exception, SyncResult = syncResult });
        }

        /// <summary>
        /// Triggers the <see cref="SyncProgressUpdate"/> event.
        /// </summary>
        /// <param name="message"></param>
        public void OnSyncProgressUpdate(string message)
        {
            SyncProgressUpdate?.Invoke(this, new SyncAuditProgressUpdateEventArgs { Message = message });
        }

        /// <summary>
        /// Triggers the <see cref="SyncProgressUpdate"/> event.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="syncResult"></param>
        public void OnSyncProgressUpdate(string message, ISyncResult syncResult)
        {
            // Message and result go together in one args object; the one-argument overload leaves
            // SyncResult null.
            SyncProgressUpdate?.Invoke(this, new SyncAuditProgressUpdateEventArgs { Message = message, SyncResult = syncResult });
        }
    }
}
