namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// Message numbers the workflow server logs under: the server's generic message, whose text is
	/// its first parameter.
	/// </summary>
	public enum MESSAGE : long
	{
		ExceptionOccured = 1,
	}
}
