/*
 * Settable description of one property on a provider object, with core and computed flags and a
 * numeric type id.
 */
namespace SourceCode.Sync.Interfaces
{
	public interface IProviderObjectProperty
	{
		int Id { get; set; }

		int ProviderObjectId { get; set; }

		string Name { get; set; }

		bool IsCore { get; set; }

		bool ComputedProperty { get; set; }

		int ProviderObjectPropertyTypeId { get; set; }
	}
}
