/*
 * Minimal instruction: a SyncKey plus a flag that says whether it carries a value.
 */
namespace SourceCode.Sync.Interfaces
{
	public interface ISyncInstruction
	{
		SyncKey Key { get; }

		bool HasValue { get; }
	}
}
