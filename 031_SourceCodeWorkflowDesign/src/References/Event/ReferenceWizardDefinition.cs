/*
 * Declares two wizard definitions for the reference event. They only pass to their base
 * constructors and show the ReferenceEventIcon image through an attribute, and one of them also
 * accepts a registered wizard element.
 */
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.References.Event
{
    [K2Image(typeof(ReferenceEventIcon))]
    public class ReferenceWizardDefinition : DefaultWizardDefinition
    {
        public ReferenceWizardDefinition()
            :base()
        {

        }

        public ReferenceWizardDefinition(SourceCode.Configuration.WizardElement registeredWizard)
            : base(registeredWizard)
        {

        }
    }
    [K2Image(typeof(ReferenceEventIcon))]
    public class ReferencePropertyWizardDefinition : DefaultPropertyWizardDefinition
    {
        public ReferencePropertyWizardDefinition()
            : base()
        {

        }
    }
}
