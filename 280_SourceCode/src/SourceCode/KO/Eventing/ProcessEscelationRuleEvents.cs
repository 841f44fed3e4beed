/*
 * Publishes four process-wide notifications: an escalation rule starting or completing, and an
 * escalation instance becoming active or completing. Each event has two raisers that fire it the
 * same way: a protected raise_ method for derived types, and an internal ...Event method for code
 * in the same assembly. Every raiser copies the shared static delegate into a local variable,
 * tests it for null and then invokes it, so raising an event with no subscribers does nothing.
 */
using System.Runtime.Remoting.Messaging;


namespace SourceCode.KO.Eventing
{
	public class ProcessEscelationRuleEvents
	{
		/// <summary>
		/// Static events hold their state for the whole application domain, so a subscribed handler
		/// stays referenced here until it unsubscribes.
		/// </summary>
		public static event ProcessEscalationRuleStartedDelegate OnProcessEscalationRuleStarted;
		protected static void raise_OnProcessEscalationRuleStarted(ProcessEscalationRuleContext param0)
		{
			// Reading the event once into a local means a handler removed on another thread
			// between the null test and the call cannot cause a null invocation.
			ProcessEscalationRuleStartedDelegate onProcessEscalationRuleStartedDelegate = ProcessEscelationRuleEvents.OnProcessEscalationRuleStarted;
			if (onProcessEscalationRuleStartedDelegate != null)
			{
				// Handlers run synchronously on the raising thread in subscription order; an
				// exception from one reaches the caller and skips the handlers after it.
				onProcessEscalationRuleStartedDelegate(param0);
			}
		}

		public static event ProcessEscalationRuleCompletedDelegate OnProcessEscalationRuleCompleted;
		protected static void raise_OnProcessEscalationRuleCompleted(ProcessEscalationRuleContext param0)
		{
			ProcessEscalationRuleCompletedDelegate onProcessEscalationRuleCompletedDelegate = ProcessEscelationRuleEvents.OnProcessEscalationRuleCompleted;
			if (onProcessEscalationRuleCompletedDelegate != null)
			{
				onProcessEscalationRuleCompletedDelegate(param0);
			}
		}
		public static event ProcessEscalationInstanceActiveDelegate OnProcessEscalationInstanceActive;
		protected static void raise_OnProcessEscalationInstanceActive(SourceCode.KO.Eventing.ProcessEscalationInstance param0)
		{
			ProcessEscalationInstanceActiveDelegate onProcessEscalationInstanceActiveDelegate = ProcessEscelationRuleEvents.OnProcessEscalationInstanceActive;
			if (onProcessEscalationInstanceActiveDelegate != null)
			{
				onProcessEscalationInstanceActiveDelegate(param0);
			}
		}

		public static event ProcessEscalationInstanceCompletedDelegate OnProcessEscalationInstanceCompleted;
		protected static void raise_OnProcessEscalationInstanceCompleted(SourceCode.KO.Eventing.ProcessEscalationInstance param0)
		{
			ProcessEscalationInstanceCompletedDelegate onProcessEscalationInstanceCompletedDelegate = ProcessEscelationRuleEvents.OnProcessEscalationInstanceCompleted;
			if (onProcessEscalationInstanceCompletedDelegate != null)
			{
				onProcessEscalationInstanceCompletedDelegate(param0);
			}
		}


		/// <summary>
		/// Fires the same event as raise_OnProcessEscalationRuleStarted, for callers inside the
		/// assembly.
		/// </summary>
		internal static void ProcessEscalationRuleStartedEvent(SourceCode.KO.Eventing.ProcessEscalationRuleContext Ctxt)
		{
			ProcessEscalationRuleStartedDelegate e = ProcessEscelationRuleEvents.OnProcessEscalationRuleStarted;
			if(e != null) 
			{
				e(Ctxt);
			}
		}

		internal static void ProcessEscalationRuleCompletedEvent(SourceCode.KO.Eventing.ProcessEscalationRuleContext Ctxt)
		{
			ProcessEscalationRuleCompletedDelegate e = ProcessEscelationRuleEvents.OnProcessEscalationRuleCompleted;
			if(e != null) 
			{
				e(Ctxt);
			}
		}

		internal static void ProcessEscalationInstanceActiveEvent(SourceCode.KO.Eventing.ProcessEscalationInstance EscInst)
		{
			ProcessEscalationInstanceActiveDelegate e = ProcessEscelationRuleEvents.OnProcessEscalationInstanceActive;
			if(e != null) 
			{
				e(EscInst);
			}
		}
		/// <summary>
		/// Fires the same event as raise_OnProcessEscalationInstanceCompleted, passing the instance
		/// straight through to the handlers.
		/// </summary>
		internal static void ProcessEscalationInstanceCompletedEvent(SourceCode.KO.Eventing.ProcessEscalationInstance EscInst)
		{
			ProcessEscalationInstanceCompletedDelegate e = ProcessEscelationRuleEvents.OnProcessEscalationInstanceCompleted;
			if(e != null) 
			{
				e(EscInst);
			}
		}
	} 
}
