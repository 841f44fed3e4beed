namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// A file attached to a process instance, or to one of its activity destinations.
	/// </summary>
	public interface IWorkflowAttachment : IAttachment, ISupportActivityScope
	{
	}
}
