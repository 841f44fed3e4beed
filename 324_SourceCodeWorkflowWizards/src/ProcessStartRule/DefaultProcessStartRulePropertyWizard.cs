/*
 * Sets up the property wizard for a process's start rule, whose name and description come from
 * resource strings and whose definition is set at construction. Initialize runs the base setup
 * first and then adds the start rule page, built from the parent process.
 */
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Wizards.ProcessStartRule 
{
    [ConfigurationName("Process Start Rule", LicensedComponentType.Other)]
	[DisplayName("SourceCode.Workflow.Wizards.StartRuleWizard.Resources.Resource", "DefaultProcessStartRulePropertyWizardDisplayName", typeof(DefaultProcessStartRulePropertyWizard))]
	[Description("SourceCode.Workflow.Wizards.StartRuleWizard.Resources.Resource", "DefaultProcessStartRulePropertyWizardDescription", typeof(DefaultProcessStartRulePropertyWizard))]
	public class DefaultProcessStartRulePropertyWizard : SourceCode.Workflow.WizardFramework.PropertyWizard
	{
		public DefaultProcessStartRulePropertyWizard()
		{
			base.Definition = new SourceCode.Workflow.Design.ProcessStartRule.DefaultProcessStartRuleWizardDefinition();
		}

		/// <summary>
        /// Initialize adds the start rule page once the base wizard is initialized.
		/// </summary>
        public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);

			// The as cast passes null to the page when the parent is not a Process.
			this.Pages.Add(new DefaultProcessStartRulePage(e.Parent as Process));
		}
	}
}
