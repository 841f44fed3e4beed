namespace SourceCode.KO
{
	/// <summary>
	/// Kind of work a process instance has queued in its state list; stored as an Int32.
	/// </summary>
	public enum State
	{
		Start = 0,
		Flow = 1,
		FlowActInst = 2,
		ServerEvent = 3,
		ClientEvent = 4,
		IPCEvent = 5,
		ActivityEscalation = 6,
		EventEscalation = 7,
		ProcessEscalation = 8,
		ExpireActivity = 9,
		ExpireAll = 10,
		GotoActivity = 11,
		DestQueue = 12,
		Debug = 13,
		Terminate = 14,
		Finish = 15
	}
}
