namespace SourceCode.KO
{
	/// <summary>
	/// Status of an event instance; stored as a byte, with the numbers the viewflow reads.
	/// </summary>
	public enum EventInstStatus
	{
		Empty = 0,
		Active = 1,
		Expired = 2,
		Completed = 3,
		Error = 4
	}
}
