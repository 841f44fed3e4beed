using System.Windows.Controls;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SmartFunctions.StartRule;
using System.Windows;

namespace SourceCode.Workflow.Wizards.SmartFunctions.PrecedingRule
{
    /// <summary>
    /// This PropertyWizard is used to create a workflow preceding rule by using the
    /// SmartFunction rule wizard.
    /// </summary>
    public class PrecedingRulePropertyWizard : PropertyWizard
    {
    }
}
