using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.SmartObjects;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SmartObjects.Resources;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
	/// <summary>
	/// Summary description for SmartObjectEventItemPropertyWizard.
	/// </summary>
	[ConfigurationName("SmartObject Event Item Property Wizard", LicensedComponentType.Integration)]
	[DisplayName("SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource", "SmartObjectEventItemPropertyWizardDisplayName", typeof(SmartObjectEventItemPropertyWizard))]
	[Description("SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource", "SmartObjectEventItemPropertyWizardDescription", typeof(SmartObjectEventItemPropertyWizard))]
	public class SmartObjectEventItemPropertyWizard : PropertyWizard
	{
		/// <summary>
		/// The definition must exist before Initialize runs.
		/// </summary>
		public SmartObjectEventItemPropertyWizard()
		{
			// Hook up our SmartObjectPropertyWizardDefinition class.
			Definition = new SmartObjectPropertyWizardDefinition();
		}

		// The parent object will be an SmartObjectEvent object.
		public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);

			// There is no requirement to use these child wizards, but I've included them 
			// for clarity.
			SmartObjectEvent soEvent = e.Parent as SmartObjectEvent;

			// Input mapping comes before return mapping, and both follow the selection page.
			Pages.Add(new WelcomePage(soEvent));
			Pages.Add(new SmartObjectEventItemSelectionPage(soEvent));
			Pages.Add(new SmartObjectEventItemPropertyMappingPage(soEvent, SmartObjectEventItemPropertyMappingPage.PropertyToDisplay.InputProperty));
			Pages.Add(new SmartObjectEventItemPropertyMappingPage(soEvent, SmartObjectEventItemPropertyMappingPage.PropertyToDisplay.ReturnProperty));
		}
	}
}
