namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// A comment on a process instance, or on one of its activity destinations.
	/// </summary>
	public interface IWorkflowComment : IComment, ISupportActivityScope
	{
	}
}
