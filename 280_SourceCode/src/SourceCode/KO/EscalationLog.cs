/*
 * Records escalation runs as a plain list. Each entry pairs a process instance, activity instance
 * and escalation ID with the date it executed.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.KO
{
    internal class EscalationLogEntry
    {
        public int m_ProcInstID;
        public int m_ActInstID;
        public int m_EscID;
        public DateTime m_ExecDate;

        public EscalationLogEntry(int pid, int aid, int escid, DateTime execdate)
        {
            this.m_ProcInstID = pid;
            this.m_ActInstID = aid;
            this.m_EscID = escid;
            this.m_ExecDate = execdate;
        }
    }

    [System.Reflection.DefaultMember("Item")]
    internal class EscalationLog : List<EscalationLogEntry>
    {
        public EscalationLog()
        {
        }
    }
}
