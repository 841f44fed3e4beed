/*
 * Payload for the SyncComplete event, carrying the finished sync result.
 */
namespace SourceCode.Sync.Interfaces
{
	public interface ISyncAuditCompleteEventArgs
	{
		ISyncResult SyncResult { get; }
	}
}
