/*
 * Runs one process-level escalation for a process instance. ExecProcEscRule evaluates the
 * escalation's rule through the instance's extender and records the result as Completed or Error.
 * ExecProcessEscalation runs the action, logs it, and then either queues the next repeat as an
 * async item or marks the instance Completed. Load restores an instance from an archive and
 * resolves its escalation definition even when the stored ID belongs to an older process version.
 * Both execute methods run inside a disposable context object and raise events around their work.
 */
using System;
using SourceCode.Logging;
using SourceCode.KO.Eventing;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
	public class ProcessEscalationInstance : EscalationInstanceBase
	{
		public ProcessEscalation Escalation
		{
			get { return (ProcessEscalation) m_Esc; }
		}//eop

		public void ExecProcEscRule()
		{
			string[] sItem;

			using (ProcessEscalationRuleContext context = new ProcessEscalationRuleContext(this))
			{
				// Raise the Rule started event:
				ProcessEscalationRuleEvents.ProcessEscalationRuleStartedEvent(context);

				sItem = new string[4];
				sItem[0] = this.Escalation.Name;
				sItem[1] = m_ID.ToString();
				sItem[2] = m_ProcInst.m_Process.Name;
				sItem[3] = m_ProcInst.m_ID.ToString();
				K2Server.GetLogger().LogMessage("ProcessInstance.ExecProcEscRule", 25072, sItem);

				// On success, an execution date earlier than the process start is raised to the
				// start date and a warning is logged. The result is set in either case before the
				// completed event fires.
				if (m_ProcInst.ExecuteExtender(Escalation.m_Rule, State.Start, ContextType.ProcessEscalationRule, context, m_ID, this.Escalation.m_Name, m_ProcInst.m_Process.m_Excep))
				{
					if (m_ExecDate < m_ProcInst.m_StartDate)
					{
						K2Server.GetLogger().LogWarningMessage("ProcessInstance.ExecProcEscRule", Global.m_RM.GetString("EscDateSmaller"), Escalation.Name);
						m_ExecDate = m_ProcInst.m_StartDate;
					}

					this.SetResult(EscRuleResult.Completed);
				}
				else
				{
					this.SetResult(EscRuleResult.Error);
				}

				// Raise the Rule completed event:
				ProcessEscalationRuleEvents.ProcessEscalationRuleCompletedEvent(context);

				sItem = new string[5];
				sItem[0] = m_ProcInst.m_Process.Name;
				sItem[1] = m_ProcInst.m_ID.ToString();
				sItem[2] = this.Escalation.Name;
				sItem[3] = "ProcEscRule";
				sItem[4] = this.m_EscRuleResult.ToString();
				K2Server.GetLogger().LogMessage("ProcessInstance.ExecProcEscRule", 25170, sItem);
			}
		}

		public void ExecProcessEscalation()
		{
			string[] sItem;

			// Expired or completed instances are skipped without logging or raising events.
			if (Status == EscalationInstanceStatus.Expired || Status == EscalationInstanceStatus.Completed) return;

			using (ProcessEscalationActionContext context = new ProcessEscalationActionContext(this))
			{
				sItem = new string[4];
				sItem[0] = this.Escalation.Name;
				sItem[1] = m_ID.ToString();
				sItem[2] = m_ProcInst.m_Process.Name;
				sItem[3] = m_ProcInst.m_ID.ToString();
				K2Server.GetLogger().LogMessage("ProcessInstance.ExecProcessEscalation", 25062, sItem);

				// A failed action puts the whole process instance into an error state and returns
				// at once. No log entry, reschedule or status change happens, and the repeat count
				// is not advanced.
				if (m_ProcInst.ExecuteExtender(Escalation.m_Action, State.ProcessEscalation, ContextType.EscalationAction, context, m_ID, this.Escalation.m_Name, m_ProcInst.m_Process.m_Excep) == false)
				{
					m_ProcInst.SetErrorState();
					return;
				}

				m_ProcInst._ProcessEscalationLog.Add(new ProcessEscalationLogEntry(m_ID, Escalation.m_ID, m_ExecDate));

				// The count is incremented before the comparison. With m_Repeats = 2, the first
				// two runs give counts 1 and 2 and reschedule, and the third gives 3 and
				// completes. Starting from a count of 0, the action therefore runs m_Repeats + 1
				// times.
				if (++m_RepeatCount <= m_Repeats)
				{
					// Determine when this escalation must be executed again:
					// Take the WorkHours definition into account when setting AsyncItems.
					WorkHours workhours = m_ProcInst.m_Process.m_WorkHours;

					if (workhours != null)
					{
						DateTime dtNowPlusRepeatOffset = DateTime.Now;
						// With work hours defined, WorkHours.CalcDate derives the next date from
						// the current time plus the repeat days and seconds.
						DateTime dtWorkHoursAware = workhours.CalcDate(dtNowPlusRepeatOffset, m_RepeatDays, m_RepeatSecs);

						this.m_ExecDate = dtWorkHoursAware;
					}
					else
					{
						// TimeSpan normalizes the seconds, so m_RepeatDays = 1 and m_RepeatSecs =
						// 3600 give one day and one hour. The zone named by m_ZoneName then
						// applies that span to the current time.
						TimeSpan tsTimeOut = new TimeSpan(m_RepeatDays, 0, 0, m_RepeatSecs);
						DateTime dtTimeOutDate = DateTime.Now;
						dtTimeOutDate = K2Server.m_AVZones.ZoneCalculateEvent(m_ZoneName, dtTimeOutDate, tsTimeOut);

						this.m_ExecDate = dtTimeOutDate;

					}

					int iProcID = m_ID;
					// The queued item carries the process instance ID, this escalation instance's
					// ID and the new execution date.
					m_ProcInst._AsyncItems.Add(new K2AsyncItem(m_ProcInst.m_ID, iProcID, AsyncType.ProcessEscalation, this.m_ExecDate));

					// Set Status to active, so that it can be executed again.
					SetStatus(EscalationInstanceStatus.Active);

					// Raise the active event:
					ProcessEscalationRuleEvents.ProcessEscalationInstanceActiveEvent(this);
				}
				else
				{
					// We are done. Set Status to Completed.
					SetStatus(EscalationInstanceStatus.Completed);

					// Raise the completed event:
					ProcessEscalationRuleEvents.ProcessEscalationInstanceCompletedEvent(this);
				}

				sItem = new string[5];
				sItem[0] = m_ProcInst.m_Process.Name;
				sItem[1] = m_ProcInst.m_ID.ToString();
				sItem[2] = this.Escalation.Name;
				sItem[3] = "ProcessEscalation";
				sItem[4] = this.Status.ToString();

				K2Server.GetLogger().LogMessage("ProcessInstance.ExecProcessEscalation", 25170, sItem);
			}
		}

		#region constructor

		internal ProcessEscalationInstance(ProcessInstance procInst)
			: base(procInst)
		{
			bool complete = false;
			try
			{
				m_AsyncType = AsyncType.ProcessEscalation;
				complete = true;
			}
			finally
			{
				// The flag makes base disposal run when the constructor body throws before
				// finishing.
				if (!complete)
					base.Dispose(true);
			}
		}

		internal ProcessEscalationInstance(ProcessInstance procInst, ProcessEscalation escalation)
			: base(procInst, escalation)
		{
			bool complete = false;
			try
			{
				m_AsyncType = AsyncType.ProcessEscalation;
				complete = true;
			}
			finally
			{
				if (!complete)
					base.Dispose(true);
			}
		}

		#endregion constructor

#region "Dispose logic for ProcessEscalationInstance and its members"
		private void DisposeManaged()
		{
			ReleaseMembers();
			GC.SuppressFinalize(this);
		}

		private void ReleaseMembers()
		{
		}
#endregion

		/// <summary>
		/// Reads fields in a fixed order: ID, escalation definition ID, status byte, execution
		/// date, repeats, repeat days, repeat seconds, repeat count, and, from archive version 13
		/// on, the zone name. This order must match the way the archive was written.
		/// </summary>
		internal void Load(ArchiveX ar)
		{
			m_ID = ar.GetInt32();
			int n = ar.GetInt32();

			// A definition ID of 0 means the instance has no escalation definition.
			if (n == 0)
				m_Esc = null;
			else
			{
				m_Esc = m_ProcInst.m_Process.FindEsc(n);
				if (m_Esc == null)
				{
					// When the current version lacks the ID, older versions are searched downward;
					// a process at version 5 checks 4, 3, 2 and then 1. The first hit is mapped
					// into the current process by name. If no version has the ID, m_Esc stays
					// null.
					for(int i = m_ProcInst.m_Process.m_Version - 1; i > 0; --i) // Note: processversions start at 1, not 0
					{
						Process tmpProc = K2Sql.GetProcess(K2Sql.GetProcID(m_ProcInst.m_Process.m_FullName,i,false));
						if (tmpProc != null)
						{
                            ProcessEscalation tmp = tmpProc.FindEsc(n);
                            if (tmp != null)
                            {
                                // Find by name, because the ID may not be correct; Last versions of the process does not contain the Esc with the correct ID in the archive.
                                m_Esc = m_ProcInst.m_Process.FindEsc(tmp.m_Name);
                                break;
                            }
						}
					}
				}
			}

			m_Status = (EscalationInstanceStatus) ar.GetByte();
			m_ExecDate = ar.GetDateTime();
			m_Repeats = ar.GetInt32();
			m_RepeatDays = ar.GetInt32();
			m_RepeatSecs = ar.GetInt32();
			m_RepeatCount = ar.GetInt32();
			if (ar.Version >= 13)
				m_ZoneName = ar.GetString();
			// The freshly loaded state matches the archive, so it is not marked as modified.
			m_Modified = false;
		}//eop

		protected override void Dispose(bool disposing) 
		{
			if (disposing)		
			{
				try
				{
					DisposeManaged();
				}
				finally 
				{ 
					base.Dispose(true); 
				}
			}
			else
			{
				try
				{
					ReleaseMembers();
				}
				finally 
				{             
					base.Dispose(false);
				}
			}
		}

	}//eoc
}//eon
