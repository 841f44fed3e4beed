/*
 * Property wizard definition for client events, tagged with DefaultClientEventImage. Its
 * constructors forward to PropertyWizardDefinition, optionally with a PropertyWizardElement, and
 * add no behaviour.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Images;

namespace SourceCode.Workflow.Design
{
    [K2ImageAttribute(typeof(DefaultClientEventImage))]
    public class DefaultClientPropertyWizardDefinition : PropertyWizardDefinition
    {
        public DefaultClientPropertyWizardDefinition()
        {
        }

        public DefaultClientPropertyWizardDefinition(PropertyWizardElement propertyWizardElement)
            : base(propertyWizardElement)
        { }
    }
}
