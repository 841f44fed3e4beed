/*
 * Wizard definition for activities, tagged with DefaultActivityImage. Both constructors pass
 * straight to WizardDefinition, the second with the registered WizardElement, and no members are
 * added.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Images;

namespace SourceCode.Workflow.Design
{
    [K2ImageAttribute(typeof(DefaultActivityImage))]
    public class DefaultActivityWizardDefinition : WizardDefinition
    {
        public DefaultActivityWizardDefinition()
            : base()
        {
        }
        public DefaultActivityWizardDefinition(WizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard)
        {
        }
    }
}
