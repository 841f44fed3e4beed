namespace SourceCode.Workflow.WizardFramework
{
	/// <summary>
	/// The library's strings and images under the name the controls ask for them by; they are
	/// those of Properties.Resources.
	/// </summary>
	internal class Resources : Properties.Resources
	{
	}
}
