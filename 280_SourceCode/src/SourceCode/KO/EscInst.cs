/*
 * Runs and restores the escalations attached to one event instance. ExecEventEscRule runs the
 * escalation's rule extender, moves a due date that falls before the event's start, and records a
 * Completed or Error result. ExecEventEscalation runs the action extender when the event, its
 * activity destination and its activity instance are all Active. It then reconciles destination
 * rights, logs the run, and either queues a repeat as an async item or marks the instance
 * Completed. Load restores instances from an archive; the collection's Load keeps only those whose
 * MustKeepState holds. Shared state lives on the process instance: its async-item queue,
 * escalation log, error state and escalation instance list.
 */
using System;
using System.Data;
using System.Security.Permissions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;

namespace SourceCode.KO
{
	// event escalation instance
	public class EventEscalationInstance : EscalationInstanceBase
	{
		internal EventInstance m_EventInst;
		public EventInstance EventInstance
		{
			get{ return this.m_EventInst; }
		}

		public EventEscalation Escalation
		{
			get{ return (EventEscalation)this.m_Esc; }
		}

		/// <summary>
		/// Callers read m_EscRuleResult, set here through SetResult, to decide whether to queue the
		/// escalation. A false return from ExecuteExtender yields Error.
		/// </summary>
		public void ExecEventEscRule()
		{
			EventEscalationRuleContext context = new EventEscalationRuleContext(this);
			try
			{
				// Log
				K2Server.GetLogger().LogMessage("ProcessInstance.ExecEventEscRule", 25073L, this.Escalation.Name, this.ID.ToString(), this.Escalation.m_Event.Name, this.m_ProcInst.m_Process.Name, this.m_ProcInst.m_ID.ToString());

				if (this.m_ProcInst.ExecuteExtender(this.Escalation.m_Rule, State.Flow, ContextType.EventEscalationRule, context, this.m_EventInst.m_ID,
				    this.Escalation.m_Name, this.Escalation.m_Event.m_Exception))
				{
					// A due date earlier than the event instance's start is logged as a warning
					// and replaced with the process instance's start date, so it is due at once
					// when queued.
					if (this.m_ExecDate < this.m_EventInst.m_StartDate)
					{
						K2Server.GetLogger().LogWarningMessage("ProcessInstance.ExecEventEscRule", Global.m_RM.GetString("EscDateSmaller"), this.Escalation.Name);
						this.m_ExecDate = this.m_ProcInst.m_StartDate;
					}
					this.SetResult(EscRuleResult.Completed);
				}
				else
				{
					this.SetResult(EscRuleResult.Error);
				}

				// Log
				K2Server.GetLogger().LogMessage("ProcessInstance.ExecEventEscRule", 25170L, this.m_ProcInst.m_Process.Name, this.m_ProcInst.m_ID.ToString(), this.Escalation.Name, "EventEscRule", this.m_EscRuleResult.ToString());
			}
			finally
			{
				if(context != null)
					context.Dispose();
			}
		}

		/// <summary>
		/// Does nothing unless the escalation is neither Expired nor Completed, the event instance
		/// is Active, and both its destination and activity instance are Active. If the action
		/// extender fails, the process enters error state and the method returns before the final
		/// log line; the finally block still disposes the context.
		/// </summary>
		public void ExecEventEscalation()
		{
			// Only execute this event escalation if we are in an active activity and the
			// escalation instance is not expired
			if( (this.Status != EscalationInstanceStatus.Expired) &&
				(this.Status != EscalationInstanceStatus.Completed) )
			{
				EventInstance ei = this.m_EventInst;
				if( ei.m_Status == EventInstStatus.Active )
				{
					ActivityInstanceDestination ad = ei.m_ActInstDest;
					if( ( ad.m_Status == ActInstDestStatus.Active ) &&
						( ad.m_ActInst.m_Status == ActInstStatus.Active ) )
					{
						K2Server.GetLogger().LogMessage("ProcessInstance.ExecEventEscalation", 25063L, this.Escalation.Name, this.m_ID.ToString(), this.Escalation.m_Event.Name, this.m_ProcInst.m_Process.Name, this.m_ProcInst.m_ID.ToString());

						EventEscalationActionContext context = new EventEscalationActionContext(this);
						try
						{
							if (this.m_ProcInst.ExecuteExtender(this.Escalation.m_Action, State.EventEscalation, ContextType.EventEscalationAction, context, this.m_ID,
							    this.Escalation.m_Name, this.Escalation.m_Event.m_Exception))
							{
								// Add new destinations
								if( ( context.m_Destinations != null ) &&
									( context.m_Destinations.Count > 0 ) )
								{
									// Compare what destinations are already added with what will be added
									ad = ei.m_ActInstDest;

									// Reads the destinations that already hold rights on this
									// activity instance destination. Rights are then created only
									// for new destinations and deleted for old ones absent from
									// the new list. For example, old {A,B} and new {B,C} creates
									// rights for C and deletes those for A.
									Destinations odds = K2Sql.GetActInstActioners(this.m_ProcInst.ID,
										this.Escalation.m_Event.m_Activity.m_ID, ad.m_ActInst.m_ID, ad.m_ID);

									foreach( Destination dest in context.m_Destinations )
									{
										if( dest.Type == DestinationType.User )
										{
											// User names are replaced by their fully qualified
											// form before the Contains checks, so they compare in
											// the same form as the stored destinations.
											FQName fq = K2Server.m_SecurityManager.GetFullyQualifiedName(dest.Name);
											dest.Name = fq.FQN;
										}

										// Dest is new?
										if( !odds.Contains(dest) )
											K2Sql.CreateDefaultActInstRights(this.m_EventInst.m_ActInstDest, dest);
									}

									// Should the old destinations be reused?
									if( odds.Count > 0 )
									{
										foreach( Destination odd in odds )
											if( !context.m_Destinations.Contains(odd) )
												K2Sql.DeleteActInstRights(this.m_EventInst.m_ActInstDest, odd);
									}
								}

								this.m_ProcInst._EventEscalationLog.Add(new EventEscalationLogEntry(this.m_ProcInst.ID,
									this.m_EventInst.m_ID, this.Escalation.m_ID, this.m_ExecDate));

								// Repeat this escalation?
								if (++this.m_RepeatCount <= this.m_Repeats)
								{
									// Calculate new escalate date
									WorkHours wh = this.Escalation.m_Event.m_Activity.m_WorkHours;
									// The increment runs before the comparison. With m_Repeats = 2
									// and a count starting at 0, the first two runs reschedule and
									// the third sets Completed. The new date counts from now:
									// through the activity's work hours when set, otherwise
									// through the m_ZoneName zone calculation.
									if (wh != null)
									{
										DateTime now = DateTime.Now;
										DateTime execDate = wh.CalcDate(now, this.m_RepeatDays, this.m_RepeatSecs);
										this.m_ExecDate = execDate;
									}
									else
									{
										// The TimeSpan constructor normalizes seconds beyond 59.
										// For example, 1 day and 3600 seconds gives 25 hours.
										TimeSpan ts = new TimeSpan (this.m_RepeatDays, 0, 0, this.m_RepeatSecs);
										DateTime dt = DateTime.Now;
										DateTime calcul = K2Server.m_AVZones.ZoneCalculateEvent(this.m_ZoneName, dt, ts);
										this.m_ExecDate = calcul;
									}
									this.m_ProcInst._AsyncItems.Add(new K2AsyncItem(this.m_ProcInst.ID,
										this.m_ID, AsyncType.Escalation, this.m_ExecDate));
									this.SetStatus(EscalationInstanceStatus.Active);
								}
								else
								{
									this.SetStatus(EscalationInstanceStatus.Completed);
								}
							}
							else
							{
								this.m_ProcInst.SetErrorState();
								return;
							}

							// Log
							K2Server.GetLogger().LogMessage("ProcessInstance.ExecEventEscalation", 25170L, this.m_ProcInst.m_Process.Name, this.m_ProcInst.m_ID.ToString(), this.Escalation.Name, "EventEscalation", this.Status.ToString());
						}
						finally
						{
							if (context != null)
								context.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// The escalation may be null here; the collection's Load passes null and Load resolves it.
		/// If the assignment throws, the base part is disposed before the exception leaves.
		/// </summary>
		internal EventEscalationInstance(ProcessInstance pi, EventInstance ei, EventEscalation esc) : base(pi, esc)
		{
			this.m_EventInst = ei;

			bool bSuccess = false;
			try
			{
				this.m_AsyncType = AsyncType.Escalation;
				bSuccess = true;
			}
			finally {
				if (!bSuccess) base.Dispose(true);
			}
		}

		#region IDisposable

		private void DisposeCore()
		{
			if(this.m_EventInst != null)
				this.m_EventInst = null;
		}

		/// <summary>
		/// Both branches clear the event instance reference first and then pass the same disposing
		/// flag to the base.
		/// </summary>
		protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				try { this.DisposeCore(); }
				finally { base.Dispose(true); }
			else {
				try { this.DisposeCore(); }
				finally { base.Dispose(false); }
			}
		}
		#endregion // IDisposable

		/// <summary>
		/// Reads fields in the archive's order: instance ID, escalation ID, status byte, due date,
		/// repeats, repeat days, repeat seconds and repeat count. The zone name follows only from
		/// archive version 13. An escalation ID of 0 leaves no definition.
		/// </summary>
		internal void Load(ArchiveX ar)
		{
			this.m_ID = ar.GetInt32();
			int id = ar.GetInt32();
			if (id == 0)
			{
				this.m_Esc = null;
			}
			else
			{
				EventEscalation ee = this.m_EventInst.m_Event.FindEsc(id);
				this.m_Esc = ee;
				if (ee == null)
				{
					// When the ID is not in the current definition, walks earlier process versions
					// from current minus one down to 1. It matches the activity and event by name,
					// then maps the old escalation's name to the current event's escalation. For
					// example, at version 5 it tries 4, 3, 2 and 1 and stops at the first match;
					// with no match m_Esc stays null.
					for (int version = this.m_ProcInst.m_Process.m_Version - 1; version > 0; --version)
					{
						Process process = K2Sql.GetProcess(K2Sql.GetProcID(this.m_ProcInst.m_Process.m_FullName, version, false));
						if (process != null)
						{
							Activity act = process.m_Activities.Find(this.m_EventInst.m_Event.m_Activity.m_Name);
							if (act != null)
							{
								Event eve = act.m_Events.Find(this.m_EventInst.m_Event.m_Name);
								if (eve != null)
								{
									EventEscalation esc = eve.FindEsc(id);
									if (esc != null)
									{
										this.m_Esc = this.m_EventInst.m_Event.FindEsc(esc.m_Name);
										break;
									}
								}
							}
						}
					}
				}
			}
			this.m_Status = (EscalationInstanceStatus) ar.GetByte();
			this.m_ExecDate = ar.GetDateTime();
			this.m_Repeats = ar.GetInt32();
			this.m_RepeatDays = ar.GetInt32();
			this.m_RepeatSecs = ar.GetInt32();
			this.m_RepeatCount = ar.GetInt32();
			if (ar.Version >= 13)
			{
				this.m_ZoneName = ar.GetString();
			}
			this.m_Modified = false;

			// Joins the process instance's escalation list only when a definition was resolved and
			// state must be kept.
			if((this.m_Esc != null) && (this.MustKeepState))
			{
				this.m_ProcInst.m_EventEscInsts.Add(this);
			}
		}
	}

	// Collection of EventEscalationInstance objects
	internal class EventEscalationInstances : EscalationInstancesBase
	{
		internal EventInstance m_EventInst;
		public new EventEscalationInstance this[int nIndex]
		{
			get { return (EventEscalationInstance) base[nIndex]; }
		}

		internal EventEscalationInstances(EventInstance ei)
			: base()
		{
			this.m_EventInst = ei;
		}

		#region IDisposable

		private void DisposeCore()
		{
			if(this.m_EventInst != null)
				this.m_EventInst = null;
		}

		protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				try { this.DisposeCore(); }
				finally { base.Dispose(true); }
			else {
				try { this.DisposeCore(); }
				finally { base.Dispose(false); }
			}
		}
		#endregion // IDisposable

		/// <summary>
		/// Reads a count, then that many instances, so the loop counts down once per entry. Entries
		/// whose MustKeepState is false are still read, which keeps the archive position correct,
		/// but they are not added.
		/// </summary>
		internal void Load(ArchiveX ar)
		{
			int count = ar.GetInt32();

			if (count > 0)
			{
				for (count--; count >= 0; count--)
				{
					EventEscalationInstance ei = new EventEscalationInstance(this.m_EventInst.m_ProcInst, this.m_EventInst, null);
					ei.Load(ar);

					if(ei.MustKeepState)
						this.Add(ei);
				}
			}
		}

		internal void Add(EventEscalationInstance ei)
		{
			base.Add(ei);
		}

		internal EventEscalationInstance Find(int nID)
		{
			return (EventEscalationInstance) base.Find(nID);
		}

	}
}
