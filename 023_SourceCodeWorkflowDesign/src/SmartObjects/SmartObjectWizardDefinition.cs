/*
 * Wizard definition for the SmartObject event, shown with SmartObjectEventIcon. Both constructors
 * forward to the base class, and one of them passes along a registered property wizard element.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.ControlBuilder;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SmartObjects
{
    [K2ImageAttribute(typeof(SmartObjectEventIcon))]
	public class SmartObjectWizardDefinition : WizardDefinition
	{
        #region Construction
		public SmartObjectWizardDefinition()
            : base()
		{ }

        public SmartObjectWizardDefinition(WizardElement registeredPropertyWizard) : base(registeredPropertyWizard) { }
        #endregion
	}
}
