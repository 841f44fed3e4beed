namespace SourceCode.Framework
{
	/// <summary>
	/// The kind of executable item a property wizard definition is attached to.
	/// </summary>
	public enum ExecutableItemType
	{
		None,
		Action,
		ActivityEscalationAction,
		ActivityEscalationRule,
		Destination,
		DestinationRule,
		Escalation,
		EscalationAction,
		Event,
		EventActionItem,
		EventEscalationAction,
		EventEscalationRule,
		EventItem,
		EventSucceedingRule,
		Exception,
		ExceptionRule,
		FinishRule,
		Line,
		LineRule,
		PrecedingRule,
		ProcessEscalationAction,
		ProcessEscalationRule,
		ProcessFinishRule,
		ProcessStartRule,
		ProcessWizard,
		StartRule,
		SucceedingRule,
		Worklist
	}
}
