namespace SourceCode.Workflow.LogExtensions
{
	/// <summary>
	/// The log messages that log service plug-ins can take.
	/// </summary>
	public enum LogType
	{
		ProcessInstanceCreate,
		ProcessInstanceSave,
	}
}
