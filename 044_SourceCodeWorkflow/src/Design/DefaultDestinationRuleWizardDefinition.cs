/*
 * Wizard definition for destination rules, tagged with DestinationPolicyWizardImage. Its two
 * constructors forward to WizardDefinition, with or without a WizardElement, and add nothing else.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Images;

namespace SourceCode.Workflow.Design
{
    [K2ImageAttribute(typeof(DestinationPolicyWizardImage))]
    public class DefaultDestinationRuleWizardDefinition : WizardDefinition
    {
        public DefaultDestinationRuleWizardDefinition(WizardElement wizardElement)
            : base(wizardElement)
        { }

        public DefaultDestinationRuleWizardDefinition()
            : base()
        { }
    }
}
