namespace SourceCode.KO
{
	/// <summary>
	/// Outcome of a destination rule; stored as a byte.
	/// </summary>
	public enum DestinationRuleResult
	{
		Empty = 0,
		Completed = 1,
		Error = 2
	}
}
