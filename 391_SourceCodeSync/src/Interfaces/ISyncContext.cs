/*
 * Everything ISyncProvider.SyncAsync receives for one sync: environment id, read-only
 * configuration, controller, dependency resolver and audit events.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Sync.Interfaces
{
	public interface ISyncContext
	{
		Guid EnvironmentId { get; }

		IReadOnlyDictionary<string, object> Configuration { get; }

		ISyncController Controller { get; }

		IDependencyResolver Dependencies { get; }

		ISyncAuditEvents AuditEvents { get; }
	}
}
