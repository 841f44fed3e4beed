using SourceCode.Logging;

namespace SourceCode.Workflow.Runtime
{
	/// <summary>
	/// A process view the workflow server loads by type name and keys by its name: it renders the
	/// stored view definition of a process or process instance to text.
	/// </summary>
	public interface IK2View
	{
		string RenderProcessDefinition(int ProcID, string ViewDefinition, IK2ViewProperties Properties, ILogger Logger);
		string RenderProcessInstance(int ProcInstID, string ViewDefinition, IK2ViewProperties Properties, ILogger Logger);
	}
}
