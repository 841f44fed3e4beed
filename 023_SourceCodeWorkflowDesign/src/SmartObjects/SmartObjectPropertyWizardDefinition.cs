/*
 * Property wizard definition for the SmartObject event, shown with SmartObjectEventIcon as its
 * image, adding no behavior of its own.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.ControlBuilder;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SmartObjects
{
    [K2ImageAttribute(typeof(SmartObjectEventIcon))]
	public class SmartObjectPropertyWizardDefinition : PropertyWizardDefinition
	{

        public SmartObjectPropertyWizardDefinition()
        { }
	}
}
