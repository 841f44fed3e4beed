/*
 * Sets up the property wizard for a process's finish rule, whose name and description come from
 * resource strings and whose definition is set at construction. Initialize runs the base setup
 * first and then adds a single finish rule page built from the parent process.
 */
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Wizards.ProcessFinishRule 
{
    [ConfigurationName("Process Finish Rule", LicensedComponentType.Other)]
	[DisplayName("SourceCode.Workflow.Wizards.FinishRuleWizard.Resources.Resource", "DefaultProcessFinishRulePropertyWizardDisplayName", typeof(DefaultProcessFinishRulePropertyWizard))]
	[Description("SourceCode.Workflow.Wizards.FinishRuleWizard.Resources.Resource", "DefaultProcessFinishRulePropertyWizardDescription", typeof(DefaultProcessFinishRulePropertyWizard))]
	public class DefaultProcessFinishRulePropertyWizard : SourceCode.Workflow.WizardFramework.PropertyWizard
	{
		public DefaultProcessFinishRulePropertyWizard()
		{
			base.Definition = new SourceCode.Workflow.Design.ProcessFinishRule.DefaultProcessFinishRuleWizardDefinition();
		}

		/// <summary>
        /// Initialize adds the finish rule page once the base wizard is initialized.
		/// </summary>
        public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);

			// The as cast yields null when the parent is not a Process, so the page is then given
			// null instead of an exception being thrown here.
			this.Pages.Add(new DefaultProcessFinishRulePage(e.Parent as Process));
		}
	}
}
