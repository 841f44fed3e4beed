/*
 * Byte-backed state of a sync run, as held by run history entries; Unknown is zero.
 */
namespace SourceCode.Sync.Enums
{
	public enum RunStatus : byte
	{
		Unknown = 0,
		Synchronizing = 1,
		Completed = 2,
		Failed = 3
	}
}
