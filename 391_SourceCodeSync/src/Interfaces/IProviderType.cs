/*
 * Provider type row: a numeric id, a type name and an executing type string.
 */
using SourceCode.Sync.Enums;

namespace SourceCode.Sync.Interfaces
{
	public interface IProviderType
	{
		int Id { get; }

		string Type { get; }

		string ExecutingType { get; }
	}
}
