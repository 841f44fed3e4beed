namespace SourceCode.Framework
{
	/// <summary>
	/// A wizard created from its configuration registration; it carries property wizards.
	/// </summary>
	public interface IWizard : IPropertyWizard
	{
		new WizardDefinition Definition { get; set; }
		WizardStatus Status { get; }
	}
}
