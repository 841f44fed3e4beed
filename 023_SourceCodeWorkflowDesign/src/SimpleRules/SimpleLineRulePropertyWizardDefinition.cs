/*
 * Defines the property wizard definition for line rules, shown with the line rule icon. It has
 * only a default constructor and one that hands a registered wizard element to the base class.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.ComponentModel;

namespace SourceCode.Workflow.Design.SimpleRules
{
    [K2Image(typeof(LineRulePropertyIcon))]
    public class SimpleLineRulePropertyWizardDefinition : PropertyWizardDefinition
    {
        #region Fields
        private K2Image _image = null;
        #endregion
        #region Constructors
        public SimpleLineRulePropertyWizardDefinition()
        {
        }
        public SimpleLineRulePropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard)
        {
        }
        #endregion
    }
}
