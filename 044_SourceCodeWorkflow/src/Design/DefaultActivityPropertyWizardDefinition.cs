/*
 * Property wizard definition for activities that adds nothing to PropertyWizardDefinition except
 * the DefaultActivityImage set through K2ImageAttribute.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Images;

namespace SourceCode.Workflow.Design
{
    [K2ImageAttribute(typeof(DefaultActivityImage))]
    public class DefaultActivityPropertyWizardDefinition : PropertyWizardDefinition
    {
        public DefaultActivityPropertyWizardDefinition()
        {
        }
    }
}
