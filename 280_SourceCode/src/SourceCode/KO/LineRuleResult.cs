namespace SourceCode.KO
{
	/// <summary>
	/// Outcome of a line rule; stored as a byte.
	/// </summary>
	public enum LineRuleResult
	{
		Empty = 0,
		True = 1,
		False = 2,
		Pass = 3,
		Fail = 4,
		Error = 5,
		Unknown = 6
	}
}
