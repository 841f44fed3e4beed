namespace SourceCode.KO
{
	/// <summary>
	/// Outcome of an activity finish rule; stored as a byte.
	/// </summary>
	public enum FinishRuleResult
	{
		False = 0,
		True = 1,
		Error = 2
	}
}
