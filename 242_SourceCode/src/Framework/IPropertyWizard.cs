namespace SourceCode.Framework
{
	/// <summary>
	/// A property wizard created from its configuration registration.
	/// </summary>
	public interface IPropertyWizard
	{
		PropertyWizardDefinition Definition { get; set; }
	}
}
