/*
 * Payload for SyncProgressUpdate: a message together with the current sync result.
 */
namespace SourceCode.Sync.Interfaces
{
	public interface ISyncAuditProgressUpdateEventArgs
	{
		ISyncResult SyncResult { get; }

		string Message { get; }
	}
}
