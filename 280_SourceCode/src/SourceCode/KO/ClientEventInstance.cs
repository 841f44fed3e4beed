using System;
using System.Security.Permissions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Runtime;
using AsyncType = SourceCode.Workflow.Client.AsyncType;

namespace SourceCode.KO
{
	// client event instance
	internal class ClientEventInstance : EventInstance
	{
		// On load
		public ClientEventInstance(ProcessInstance pi, ActivityInstanceDestination ad, Event e)
			: base(pi, ad, e)
		{ }

		// In-memory
		public ClientEventInstance(ActivityInstanceDestination ad)
			: base(ad)
		{ }

		/// <summary>
		/// Does nothing unless the event is neither Expired nor Completed and both its destination
		/// and its activity instance are Active. Escalation dates are worked out before the
		/// extender runs, so escalations are queued even when the event later fails.
		/// </summary>
		internal void ExecClientEvent()
		{
			// Only execute this event if we are in an active activity
			if ((this.Status != SourceCode.KO.EventInstStatus.Expired) &&
			    (this.Status != SourceCode.KO.EventInstStatus.Completed))
			{
				ActivityInstanceDestination ad = this.m_ActInstDest;
				if ((ad.m_Status == SourceCode.KO.ActInstDestStatus.Active) &&
				    (ad.m_ActInst.m_Status == SourceCode.KO.ActInstStatus.Active))
				{
					Eventing.EventInstanceEvents.EventStartedEvent(this);

					// Create new event escalation instances?
					if (this.m_EscInsts.Count == 0)
					{
						// Escalation instances are created only the first time. On a later run,
						// such as after loading, the instances already present are reused.
						for (int i = 0; i < this.m_Event.m_Escalations.Count; ++i)
							this.m_ProcInst.CreateEventEscInst(this, this.m_Event.m_Escalations[i]);
					}

					// Calculate event escalation dates
					for (int i = 0; i < this.m_EscInsts.Count; ++i)
					{
						EventEscalationInstance ei = this.m_EscInsts[i];
						if ((ei.m_Status == SourceCode.KO.EscalationInstanceStatus.Active)
						    || (ei.m_Status == SourceCode.KO.EscalationInstanceStatus.Error))
						{
							// Only Active or Error instances get their rule run again. Any other
							// status is left as it is and is not queued again.
							ei.ExecEventEscRule();
						}
						else
							continue;
						
						switch (ei.m_EscRuleResult)
						{
							case EscRuleResult.Completed:
								// The escalation is queued for its computed date and its status is
								// set back to Active, which clears an earlier Error.
								this.m_ProcInst._AsyncItems.Add(new K2AsyncItem(this.m_ProcInst.m_ID, ei.m_ID, AsyncType.Escalation, ei.m_ExecDate));
								ei.m_Status = EscalationInstanceStatus.Active;
								break;

							case EscRuleResult.Error:
								ei.m_Status = EscalationInstanceStatus.Error;
								this.m_ProcInst.SetErrorState();
								// A failed rule stops the whole start. The start date is not set
								// and the extender does not run.
								return;
						}
					}

					// Set start date
					DateTime now = DateTime.Now;
					this.SetStartDate(now);

					// Log
					K2Server.GetLogger().LogMessage("ProcessInstance.ExecClientEvent", 25040L, this.m_Event.Name, this.ID.ToString(), this.m_Event.Activity.Name, this.m_ActInstDest.m_ActInst.ID.ToString(), this.m_ProcInst.m_Process.Name, this.m_ProcInst.m_ID.ToString());

					// Create context
					ClientEventContext context = new ClientEventContext(this);
					try
					{
						// Execute event extender
						Event evt = this.m_Event;
						// A false result from the extender marks both the event and the process as
						// Error. The open item count is not changed on that path.
						if (this.m_ProcInst.ExecuteExtender(evt.m_Code, State.ClientEvent, ContextType.ClientEvent, context, this.m_ID, evt.m_Name, evt.m_Exception))
						{
							// Change status
							this.SetStatus(EventInstStatus.Active);

							// Increase open item count
							this.m_ProcInst.AddOpenItems(1);

							// Set verify login
							this.m_ProcInst._Worklist.SetVerify(context.m_VerifyCredentials);

							// Set event state
							this.m_EventListType = EventListType.ActionList;

							// Set finish date
							DateTime now2 = DateTime.Now;
							this.SetFinishDate(now2);

							Eventing.EventInstanceEvents.EventActiveEvent(this);
						}
						else
						{
							// Change status to error
							this.SetStatus(EventInstStatus.Error);
							this.m_ProcInst.SetErrorState();

							// Set finish date
							DateTime now2 = DateTime.Now;
							this.SetFinishDate(now2);

							Eventing.EventInstanceEvents.EventCompletedEvent(this);
						}
					}
					finally
					{
						// The context is disposed even if the extender throws.
						if (context != null)
							context.Dispose();
					}

					// Log
					K2Server.GetLogger().LogMessage("ProcessInstance.ExecClientEvent", 25170L, this.m_ProcInst.m_Process.Name, this.m_ProcInst.m_ID.ToString(), this.m_Event.Name, "ClientEvent", this.Status.ToString());
				}
			}
		}
	}
}
