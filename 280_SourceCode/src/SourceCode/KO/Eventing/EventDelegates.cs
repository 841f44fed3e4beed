/*
 * Declares the handler signatures for server lifecycle notifications. Most come as
 * Started/Completed pairs, with Active added for events and escalations, over activities, rules,
 * events, processes and escalations; a few cover worklist rights, sharing and deletions. A handler
 * sees only the single context or instance object, or the plain values, that its signature lists.
 */
namespace SourceCode.KO.Eventing
{
	// Handlers of the static events the server raises through the *Events classes of this
	// namespace: each takes what the matching raise method passes.
	public delegate void ActivityStartedDelegate(ActivityInstance ActInst);
	/// <summary>
	/// Both halves of each pair share a parameter list, so one method with that signature can be
	/// attached to the started and the completed event alike.
	/// </summary>
	public delegate void ActivityCompletedDelegate(ActivityInstance ActInst);
	public delegate void DestinationRuleStartedDelegate(DestinationRuleContext Ctxt);
	public delegate void DestinationRuleCompletedDelegate(DestinationRuleContext Ctxt);
	public delegate void EventStartedDelegate(EventInstance EventInst);
	public delegate void EventActiveDelegate(EventInstance EventInst);
	public delegate void EventCompletedDelegate(EventInstance EventInst);
	public delegate void FinishRuleStartedDelegate(ActivityFinishRuleContext context);
	public delegate void FinishRuleCompletedDelegate(ActivityFinishRuleContext context);
	/// <summary>
	/// Carries only a message string, with no instance or context object.
	/// </summary>
	public delegate void K2SystemEventDelegate(string message);
	public delegate void LineRuleStartedDelegate(LineRuleContext Ctxt);
	public delegate void LineRuleCompletedDelegate(LineRuleContext Ctxt);
	public delegate void PrecedingRuleStartedDelegate(PrecedingRuleContext Ctxt);
	public delegate void PrecedingRuleCompletedDelegate(PrecedingRuleContext Ctxt);
	public delegate void ProcessStartedDelegate(ProcessInstance ProcInst);
	public delegate void ProcessCompletedDelegate(ProcessInstance ProcInst);
	public delegate void ProcessTerminatedDelegate(ProcessInstance ProcInst);
	/// <summary>
	/// Unlike the other process delegates, this one gets an event-args object rather than the
	/// process instance.
	/// </summary>
	public delegate void ProcessErrorDelegate(ProcessInstanceErrorEventArgs e);
	public delegate void StartRuleStartedDelegate(StartRuleContext Ctxt);
	public delegate void StartRuleCompletedDelegate(StartRuleContext Ctxt);
	public delegate void SucceedingRuleStartedDelegate(SucceedingRuleContext Ctxt);
	public delegate void SucceedingRuleCompletedDelegate(SucceedingRuleContext Ctxt);
	public delegate void ActivityEscalationRuleStartedDelegate(ActivityEscalationRuleContext Ctxt);
	public delegate void ActivityEscalationRuleCompletedDelegate(ActivityEscalationRuleContext Ctxt);
	public delegate void ActivityEscalationInstanceActiveDelegate(ActivityEscalationInstance EscInst);
	public delegate void ActivityEscalationInstanceCompletedDelegate(ActivityEscalationInstance EscInst);
	public delegate void ProcessEscalationRuleStartedDelegate(ProcessEscalationRuleContext Ctxt);
	public delegate void ProcessEscalationRuleCompletedDelegate(ProcessEscalationRuleContext Ctxt);
	public delegate void ProcessEscalationInstanceActiveDelegate(ProcessEscalationInstance EscInst);
	public delegate void ProcessEscalationInstanceCompletedDelegate(ProcessEscalationInstance EscInst);
	/// <summary>
	/// Rights added and removed pass a WorklistItemContext, while an added worklist item passes a
	/// WorklistItemInstanceContext, so one method can't handle both kinds.
	/// </summary>
	public delegate void ActionInstanceRightsAddedDelegate(WorklistItemContext worklistitem);
	public delegate void ActionInstanceRightsRemovedDelegate(WorklistItemContext worklistitem);
	public delegate void WorklistItemAddedDelegate(WorklistItemInstanceContext worklistitem);
	public delegate void SharingStatusChangedDelegate(string user_name, int status);
	public delegate void ProcessDeletedDelegate(string processFullname);
	/// <summary>
	/// Definition and instance deletions carry the process ID besides the full name; a plain
	/// process deletion carries only the name.
	/// </summary>
	public delegate void ProcessDefinitionDeletedDelegate(string processFullname, int processID);
	public delegate void ProcessInstancesDeletedDelegate(string processFullname, int processID);
}
