namespace SourceCode.KO
{
	/// <summary>
	/// Where in a process an error or extender call arose; the numbers are those of the error log context.
	/// </summary>
	public enum ContextType
	{
		PrecedingRule = 0,
		StartRule = 1,
		DestinationRule = 2,
		SucceedingRule = 3,
		LineRule = 4,
		ServerEvent = 5,
		ClientEvent = 6,
		IPCEvent = 7,
		EscalationRule = 8,
		EscalationAction = 9,
		ProcessEscalationRule = 10,
		ProcessStartRule = 12,
		ProcessFinishRule = 13,
		EventEscalationRule = 14,
		EventEscalationAction = 15,
		EventSucceedingRule = 16,
		ThresholdRule = 18,
		FinishRule = 24
	}
}
