namespace SourceCode.KO
{
	/// <summary>
	/// Where a debugged activity instance stands, in the order its steps run.
	/// </summary>
	public enum ActivityDebugStatus
	{
		Empty = 0,
		Start = 1,
		StepPrecRule = 2,
		StepStartRule = 3,
		StepDestRule = 4,
		StepEvent = 5,
		StepSucRule = 6,
		Return = 7
	}
}
