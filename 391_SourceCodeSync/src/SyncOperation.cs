namespace SourceCode.Sync
{
	/// <summary>
	/// Stored as a byte, so the numeric values are what persists; renumbering changes the meaning
	/// of values already saved.
	/// </summary>
	public enum SyncOperation : byte
	{
		MergeSet = 0,
		ReplaceSet = 1,
		DeleteSet = 2,
		/// <summary>
		/// The names the identity instructions and the storage use for a merge and a delete.
		/// </summary>
		Create = MergeSet,
		Delete = DeleteSet
	}
}
