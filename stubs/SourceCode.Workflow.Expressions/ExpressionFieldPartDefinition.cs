// Stand-in for the expression field part's wizard definition of SourceCode.Workflow.Expressions.Wizard, which no
// part holds: the definition an expression field part is saved with, with the wizard framework's behaviour.
using SourceCode.Framework;

namespace SourceCode.Workflow.Expressions.Wizard
{
	public class ExpressionFieldPartDefinition : WizardDefinition
	{
	}
}
