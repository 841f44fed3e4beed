namespace SourceCode.KO
{
	/// <summary>
	/// Outcome of an escalation rule.
	/// </summary>
	public enum EscRuleResult
	{
		Empty = 0,
		Completed = 1,
		Error = 2
	}
}
