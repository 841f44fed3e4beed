namespace SourceCode.KO
{
	/// <summary>
	/// Status of a process instance; stored as a byte, with the numbers of the management ProcessInstanceStatus.
	/// </summary>
	public enum ProcInstStatus
	{
		Error = 0,
		Running = 1,
		Active = 2,
		Completed = 3,
		Stopped = 4,
		Deleted = 5,
		Terminated = 6
	}
}
