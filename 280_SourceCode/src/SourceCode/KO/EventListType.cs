namespace SourceCode.KO
{
	/// <summary>
	/// List an event instance stands on.
	/// </summary>
	public enum EventListType
	{
		None = 0,
		Worklist = 1,
		ServerList = 2,
		IPCList = 3,
		ActionList = 4,
		Open = 5
	}
}
