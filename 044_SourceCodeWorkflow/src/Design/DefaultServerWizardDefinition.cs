/*
 * Wizard definitions for the default server event. The wizard definition gets its image from the
 * K2Image attribute, while the property wizard definition builds its image from a XAML resource.
 */
namespace SourceCode.Workflow.Design
{
	using SourceCode.Workflow.Authoring;
	using SourceCode.Framework;
	using SourceCode.Configuration;
	using SourceCode.Workflow.Images;
	using System.Resources;
	using SourceCode.Framework.Design;

	[K2Image(typeof(DefaultServerEventImage))]
	public class DefaultServerWizardDefinition : WizardDefinition
	{
		public DefaultServerWizardDefinition() {}
		public DefaultServerWizardDefinition(WizardElement registeredWizard) : base(registeredWizard) {}
	}

	public class DefaultServerPropertyWizardDefinition : PropertyWizardDefinition
	{
		/// <summary>
		/// The argument is cast to PropertyWizardElement, so a non-null element of another kind
		/// throws InvalidCastException.
		/// </summary>
		public DefaultServerPropertyWizardDefinition(WizardElement wizardElement) : base((PropertyWizardElement)wizardElement) {}
		public DefaultServerPropertyWizardDefinition() {}

		protected override K2Image CreateImage()
		{	
			return new K2Image(SourceCode.Workflow.Authoring.Resources.DefaultServerEventImageXAML);
		}
	}
}
