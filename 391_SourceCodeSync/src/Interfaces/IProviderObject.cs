/*
 * Named object defined for a provider type, with the collection of properties that describe it.
 */
using System.Collections.Generic;

namespace SourceCode.Sync.Interfaces
{
	public interface IProviderObject
	{
		int Id { get; }

		int ProviderTypeId { get; }

		IProviderType ProviderType { get; }

		string Name { get; }

		ICollection<IProviderObjectProperty> Properties { get; }
	}
}
