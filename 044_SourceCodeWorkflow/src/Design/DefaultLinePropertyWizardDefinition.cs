/*
 * Property wizard definition for lines whose constructors forward to PropertyWizardDefinition, the
 * second with a registered PropertyWizardElement. Unlike the line wizard, it carries no image
 * attribute.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Images;

namespace SourceCode.Workflow.Design
{
    public class DefaultLinePropertyWizardDefinition : PropertyWizardDefinition
    {
        public DefaultLinePropertyWizardDefinition()
        { }

        public DefaultLinePropertyWizardDefinition(SourceCode.Configuration.PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard)
        { }
    }
}
