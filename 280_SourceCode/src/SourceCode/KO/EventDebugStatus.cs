namespace SourceCode.KO
{
	/// <summary>
	/// Where a debugged event instance stands.
	/// </summary>
	public enum EventDebugStatus
	{
		Empty = 0,
		StepExtender = 1,
		Return = 2
	}
}
