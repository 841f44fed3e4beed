namespace SourceCode.KO
{
	/// <summary>
	/// Outcome of a start rule; stored as a byte.
	/// </summary>
	public enum StartRuleResult
	{
		Empty = 0,
		Completed = 1,
		Error = 2
	}
}
