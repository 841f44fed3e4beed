/*
 * Declares the installation kinds, valued 1 and 2, and two source-field choices.
 */
namespace SourceCode.Workflow.TaskList
{
    public enum InstallationTypes { k2blackpoint = 1, k2belbera = 2 }
	public enum SourceField { WorklistItemUrl, ViewflowUrl };
}
