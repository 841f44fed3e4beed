namespace SourceCode.KO
{
	/// <summary>
	/// Status of an activity instance destination; stored as a byte.
	/// </summary>
	public enum ActInstDestStatus
	{
		Empty = 0,
		Active = 1,
		Expired = 2,
		Completed = 3,
		Error = 4
	}
}
