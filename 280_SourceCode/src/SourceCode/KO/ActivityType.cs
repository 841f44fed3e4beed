namespace SourceCode.KO
{
	/// <summary>
	/// Kind of activity, read from the process definition as an Int32.
	/// </summary>
	public enum ActivityType
	{
		Normal = 0,
		Single = 1,
		Generic = 2,
		Form = 3,
		Form_staff = 4,
		Decision = 5,
		SerialActivity = 6,
		ParallelActivity = 7,
		ParallelSerialActivity = 8,
		AdhocParentActivity = 9
	}
}
