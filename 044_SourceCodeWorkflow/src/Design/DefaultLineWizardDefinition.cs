/*
 * Wizard definition for lines, tagged with DefaultLineImage; its constructors forward to
 * WizardDefinition, optionally with a registered WizardElement.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Images;

namespace SourceCode.Workflow.Design
{
    [K2ImageAttribute(typeof(DefaultLineImage))]
    public class DefaultLineWizardDefinition : WizardDefinition
    {
        public DefaultLineWizardDefinition()
            : base()
        { }

        public DefaultLineWizardDefinition(SourceCode.Configuration.WizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard)
        { }
    }
}
