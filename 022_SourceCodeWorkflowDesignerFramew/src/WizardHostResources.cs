namespace SourceCode.Workflow.DesignerFramework
{
	/// <summary>
	/// The wizard host's strings under the name the host asks for them by; they are those of
	/// Properties.Resources.
	/// </summary>
	internal class WizardHostResources : Properties.Resources
	{
	}
}
