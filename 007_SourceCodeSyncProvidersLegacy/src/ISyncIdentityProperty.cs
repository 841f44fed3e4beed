/*
 * A named property value tagged with the core property it maps to.
 */
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Providers.Legacy {
	internal interface ISyncIdentityProperty {
		string Name { get; }
		string Value { get; }
		CoreProperty CoreProperty { get; }
	}
}
