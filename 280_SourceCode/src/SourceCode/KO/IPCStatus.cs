namespace SourceCode.KO
{
	/// <summary>
	/// Status of an IPC item; stored as a byte.
	/// </summary>
	public enum IPCStatus
	{
		Send = 0,
		IPCSend = 1,
		Fetch = 2,
		FetchUpgrade = 3,
		FetchExpire = 4,
		Remove = 5,
		Terminate = 6
	}
}
