/*
 * Limits on name length, plus a SkipDeleted string equal to its own name.
 */
namespace SourceCode.Sync
{
	public static class SyncConstants
	{
		public const int MaxProviderNameLength = 50;

		public const int MaxProviderInstanceNameLength = 128;

		public const string SkipDeleted = nameof(SkipDeleted);
	}
}
