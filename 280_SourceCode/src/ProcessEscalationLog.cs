/*
 * Holds escalation log entries, each pairing a process instance ID and an escalation ID with the
 * time it ran. The list adds no behavior of its own.
 */
using System.Collections.Generic;
using System.Reflection;
using System;

internal class ProcessEscalationLogEntry
{
	public int m_ProcInstID;
	public int m_EscID;
	public DateTime m_ExecDate;

	public ProcessEscalationLogEntry(int pid, int escid, DateTime execdate)
	{
		m_ProcInstID = pid;
		m_EscID = escid;
		m_ExecDate = execdate;
	}
}

[DefaultMember("Item")]
internal class ProcessEscalationLog : List<ProcessEscalationLogEntry>
{
}
