/*
 * Writes user, group and group-membership instructions one identity at a time, and exposes running
 * counts of identities, links and properties.
 */
using System.Collections.Generic;

namespace SourceCode.Sync.Providers.Legacy {
	internal interface ISyncInstructionWriter {
		int IdentityCount { get; }
		int LinkCount { get; }
		int PropertyCount { get; }

		void WriteUserSyncInstruction(ISyncIdentity user);
		void WriteGroupSyncInstruction(ISyncIdentity group);
		void WriteGroupMemberSyncInstruction(ISyncIdentity group, IEnumerable<string> members);
	}
}
