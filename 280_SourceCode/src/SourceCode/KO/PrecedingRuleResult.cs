namespace SourceCode.KO
{
	/// <summary>
	/// Outcome of a preceding rule; stored as a byte.
	/// </summary>
	public enum PrecedingRuleResult
	{
		Empty = 0,
		True = 1,
		False = 2,
		Error = 3
	}
}
