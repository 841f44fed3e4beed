using System;

namespace SourceCode.Workflow.Logger
{
	/// <summary>
	/// One traced piece of work: what was started, by whom and when.
	/// </summary>
	internal class WorkflowLoggingScope
	{
		internal readonly int m_ProcID;
		internal readonly string m_ProcFullName;
		internal readonly string m_UserFQN;
		internal readonly DateTime m_Start = DateTime.Now;

		internal WorkflowLoggingScope(int procID, string procFullName, string userFQN)
		{
			m_ProcID = procID;
			m_ProcFullName = procFullName;
			m_UserFQN = userFQN;
		}
	}
}
