/*
 * Payload for the SyncCancel event, carrying the sync result at cancellation.
 */
namespace SourceCode.Sync.Interfaces
{
	public interface ISyncAuditCancelEventArgs
	{
		ISyncResult SyncResult { get; }
	}
}
