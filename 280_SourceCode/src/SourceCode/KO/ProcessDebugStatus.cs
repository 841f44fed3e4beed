namespace SourceCode.KO
{
	/// <summary>
	/// Debug command a debugged process instance runs under: the stepping commands come first, up to
	/// StepOut, which callers compare against.
	/// </summary>
	public enum ProcessDebugStatus
	{
		Empty = 0,
		StepInto = 1,
		StepOver = 2,
		StepOut = 3,
		Run = 4,
		Start = 5,
		Return = 6
	}
}
