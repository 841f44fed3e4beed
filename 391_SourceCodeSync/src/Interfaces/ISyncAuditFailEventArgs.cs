/*
 * Payload for SyncFail: the sync result and the exception behind the failure.
 */
using System;

namespace SourceCode.Sync.Interfaces
{
	public interface ISyncAuditFailEventArgs
	{
		ISyncResult SyncResult { get; }

		Exception Exception { get; }
	}
}
