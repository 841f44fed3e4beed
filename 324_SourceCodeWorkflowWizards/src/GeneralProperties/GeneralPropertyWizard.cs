/*
 * Property wizard for general properties. The constructor installs the general-properties wizard
 * definition, and Initialize runs the base setup and then adds a single GeneralPropertyPage for
 * the item the wizard was opened on.
 */
#region Imports

using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.GeneralProperties.Resources;
using SourceCode.Workflow.WizardFramework;

#endregion Imports

namespace SourceCode.Workflow.Wizards.GeneralProperties
{
	[SourceCode.Configuration.ConfigurationName("General Property Wizard")]
	[DisplayName("SourceCode.Workflow.Wizards.GeneralProperties.Resources.Resource", "GeneralPropertyWizardDisplayName", typeof (SourceCode.Workflow.Wizards.GeneralProperties.GeneralPropertyWizard))]
	[Description("SourceCode.Workflow.Wizards.GeneralProperties.Resources.Resource", "GeneralPropertyWizardDescription", typeof (SourceCode.Workflow.Wizards.GeneralProperties.GeneralPropertyWizard))]
	public class GeneralPropertyWizard : PropertyWizard
	{

		public GeneralPropertyWizard()
		{
			// The definition is assigned at construction, before the host calls Initialize.
			base.Definition = new SourceCode.Workflow.Design.GeneralProperties.GeneralPropertiesPropertyWizardDefinition();
		}
		
		public override void Initialize(SourceCode.Framework.WizardInitializeArgs e)
		{
			// Base initialization runs before the page is added; the parent is cast with as, so a
			// parent that is not a PersistableContainerObject reaches the page as null.
			base.Initialize(e);
			//Add pages
			this.Pages.Add(new GeneralPropertyPage(e.Parent as PersistableContainerObject));
		}
	}
}
