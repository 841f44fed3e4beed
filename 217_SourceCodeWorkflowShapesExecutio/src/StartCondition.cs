namespace SourceCode.Workflow.Shapes.Execution.Core
{
	/// <summary>
	/// Determines which start rule is applied to an activity
	/// </summary>
	internal enum StartCondition
	{
		/// <summary>
		/// None is the default value only. GetStartCondition never yields it for any pair of flags.
		/// </summary>
		None = 0,
		StartWithDate = 1,
		StartWithTime = 2,
		StartWithDateTime = 3,
		StartNow = 4
	}
}
