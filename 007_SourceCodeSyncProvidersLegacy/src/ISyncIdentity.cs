/*
 * Describes one identity to sync: core fields, extra name/value properties and a manager key, plus
 * a hook taking the full identity collection.
 */
using System.Collections.Generic;

namespace SourceCode.Sync.Providers.Legacy {
	internal interface ISyncIdentity {
		IEnumerable<ISyncIdentityProperty> Properties { get; }
		string Name { get; }
		string ID { get; }
		string Description { get; }
		string Email { get; }
		string DisplayName { get; }
		SyncKey ManagerKey { get; }

		void SetManager(ICollection<ISyncIdentity> identities);
	}
}
