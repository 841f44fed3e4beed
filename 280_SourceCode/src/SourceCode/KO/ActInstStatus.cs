namespace SourceCode.KO
{
	/// <summary>
	/// Status of an activity instance; stored as a byte, with the numbers the viewflow reads.
	/// </summary>
	public enum ActInstStatus
	{
		Empty = 0,
		Waiting = 1,
		Active = 2,
		Expired = 3,
		Completed = 4,
		Debug = 5,
		// The status the view and the shapes read a failed activity instance under.
		Error = 6
	}
}
