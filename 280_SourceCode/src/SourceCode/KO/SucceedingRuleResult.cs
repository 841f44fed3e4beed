namespace SourceCode.KO
{
	/// <summary>
	/// Outcome of a succeeding rule; stored as a byte.
	/// </summary>
	public enum SucceedingRuleResult
	{
		Empty = 0,
		True = 1,
		False = 2,
		Error = 3
	}
}
