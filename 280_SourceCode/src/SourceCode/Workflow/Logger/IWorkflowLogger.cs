namespace SourceCode.Workflow.Logger
{
	/// <summary>
	/// Traces the work the workflow server does for a client: a call opens a scope and closes it
	/// when the work ends.
	/// </summary>
	internal interface IWorkflowLogger
	{
		WorkflowLoggingScope ExecuteProcessInstanceStart(int procID, string procFullName, string userFQN);
		void ExecuteProcessInstanceStop(WorkflowLoggingScope scope, int procInstID);
	}
}
