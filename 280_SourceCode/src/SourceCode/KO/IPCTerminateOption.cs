namespace SourceCode.KO
{
	/// <summary>
	/// What happens to a child process when its IPC event ends early; stored as a byte.
	/// </summary>
	public enum IPCTerminateOption
	{
		None = 0,
		Terminate = 1,
		Delete = 2,
		Disconnect = 3
	}
}
