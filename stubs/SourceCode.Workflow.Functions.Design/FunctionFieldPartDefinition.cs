// Stand-in for the function field part's wizard definition of SourceCode.Workflow.Functions.Design, which no part
// holds: the definition a function field part is saved with, with the wizard framework's behaviour.
using SourceCode.Framework;

namespace SourceCode.Workflow.Functions.Design
{
	public class FunctionFieldPartDefinition : WizardDefinition
	{
		public FunctionFieldPartDefinition()
		{
		}

		public FunctionFieldPartDefinition(SourceCode.Configuration.WizardElement registeredWizard)
			: base(registeredWizard)
		{
		}
	}
}
