using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.SmartFunctions.StartRule
{
    /// <summary>
    /// This PropertyWizard is used to create a workflow start rule by using the
    /// SmartFunction rule wizard.
    /// </summary>
    public class StartRulePropertyWizard : PropertyWizard
    {
    }
}
