namespace SourceCode.KO
{
	/// <summary>
	/// Outcome of an activity outcome rule; stored as a byte.
	/// </summary>
	public enum OutcomeResult
	{
		Empty = 0,
		True = 1,
		False = 2,
		// The name the shapes read a true outcome under.
		Set = True
	}
}
