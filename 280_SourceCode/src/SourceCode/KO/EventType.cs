namespace SourceCode.KO
{
	/// <summary>
	/// Kind of event, read from the process definition as a byte; the numbers are those of the management EventTypes.
	/// </summary>
	public enum EventType
	{
		None = 0,
		Server = 1,
		Client = 2,
		IPC = 3
	}
}
