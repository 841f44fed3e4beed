namespace SourceCode.Framework
{
	/// <summary>
	/// An object that a wizard configures, through the wizard definition it carries.
	/// </summary>
	public interface IWizardConfigurable
	{
		WizardDefinition WizardDefinition { get; set; }
	}
}
