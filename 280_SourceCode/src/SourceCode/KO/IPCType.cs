namespace SourceCode.KO
{
	/// <summary>
	/// Kind of IPC work item; stored as an Int32.
	/// </summary>
	public enum IPCType
	{
		IPCSend = 0,
		IPCReturn = 1,
		IPCFetch = 2,
		IPCRemove = 3
	}
}
