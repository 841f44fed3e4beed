/*
 * Plain wizard and property wizard definitions. They add nothing but constructors, and they pass
 * any registered element straight to the base class, with no image or behaviour of their own.
 */
namespace SourceCode.Workflow.Design
{
	using SourceCode.Workflow.Authoring;
	using SourceCode.Framework;
	using SourceCode.Configuration;
	using SourceCode.Workflow.Images;
	
	using Resources = SourceCode.Workflow.Authoring.Resources;
	using System.Resources;

	public class DefaultWizardDefinition : WizardDefinition
	{
		public DefaultWizardDefinition() {}
		public DefaultWizardDefinition(WizardElement registeredWizard) : base(registeredWizard) {}
	}

	public class DefaultPropertyWizardDefinition : PropertyWizardDefinition
	{
		public DefaultPropertyWizardDefinition() {}
		public DefaultPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard) : base(registeredPropertyWizard) {}
	}
}
