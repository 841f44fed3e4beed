using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
#pragma warning disable 1591

namespace SourceCode.Workflow.Design.ProcessFinishRule
{
    /// <summary>
    /// Default Process Finish Rule Wizard Definition
    /// </summary>
    [K2Image(typeof(ProcessFinishRuleWizardImage))]
    public class DefaultProcessFinishRuleWizardDefinition : PropertyWizardDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultProcessFinishRuleWizardDefinition"/> class.
        /// </summary>
        public DefaultProcessFinishRuleWizardDefinition()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultProcessFinishRuleWizardDefinition"/> class.
        /// </summary>
        /// <param name="propertyWizardElement">The property wizard element.</param>
        public DefaultProcessFinishRuleWizardDefinition(PropertyWizardElement propertyWizardElement)
            : base(propertyWizardElement)
        { }
    }
}
#pragma warning restore 1591
