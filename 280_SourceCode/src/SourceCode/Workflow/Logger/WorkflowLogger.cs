using System;

namespace SourceCode.Workflow.Logger
{
	/// <summary>
	/// Traces process instance starts to the server log at debug level, with the time each took.
	/// </summary>
	internal class WorkflowLogger : IWorkflowLogger
	{
		private readonly SourceCode.Logging.Logger m_Logger;

		internal WorkflowLogger(SourceCode.Logging.Logger logger)
		{
			m_Logger = logger;
		}

		public WorkflowLoggingScope ExecuteProcessInstanceStart(int procID, string procFullName, string userFQN)
		{
			return new WorkflowLoggingScope(procID, procFullName, userFQN);
		}

		/// <summary>
		/// A start that failed before its scope was opened passes no scope and is not traced.
		/// </summary>
		public void ExecuteProcessInstanceStop(WorkflowLoggingScope scope, int procInstID)
		{
			if (scope == null)
				return;
			m_Logger.LogDebugMessage("K2Server.StartProcessInstance", string.Format("{0} started instance {1} of {2} ({3}) in {4} ms",
				scope.m_UserFQN, procInstID, scope.m_ProcFullName, scope.m_ProcID, (int)(DateTime.Now - scope.m_Start).TotalMilliseconds));
		}
	}
}
