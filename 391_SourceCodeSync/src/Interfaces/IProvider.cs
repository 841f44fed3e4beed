/*
 * Read-only view of a named provider: its type as id and object, and an enabled flag.
 */
using SourceCode.Sync.Enums;

namespace SourceCode.Sync.Interfaces
{
	public interface IProvider
	{
		int Id { get; }

		int TypeId { get; }

		IProviderType Type { get; }

		string Name { get; }

		bool Enabled { get; }
	}
}
