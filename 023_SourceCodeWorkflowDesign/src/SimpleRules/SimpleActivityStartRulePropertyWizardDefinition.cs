/*
 * Describes the property wizard for the simple activity start rule and tags it with StartRuleImage
 * as its image. Both constructors add nothing to the base wizard definition; the second passes the
 * registered wizard element on.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Utilities;

using SourceCode.Workflow.Management;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SimpleRules
{
	[K2Image(typeof(StartRuleImage))]
	public class SimpleActivityStartRulePropertyWizardDefinition : PropertyWizardDefinition
	{
		private K2Image _image;

		public SimpleActivityStartRulePropertyWizardDefinition()
		{
		}
		public SimpleActivityStartRulePropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard)
			: base(registeredPropertyWizard)
		{
		}
	}
}
