namespace SourceCode.KO
{
	/// <summary>
	/// Status of an IPC return; stored as a byte.
	/// </summary>
	public enum IPCReturnStatus
	{
		Ready = 0,
		Received = 1,
		Deleted = 2
	}
}
