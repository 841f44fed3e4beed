/*
 * Forwards an escalation action and context type name to the base generator unchanged.
 */
namespace SourceCode.Workflow.Authoring.Design.Serialization
{
	internal abstract class EscalationActionCodeGenerator : ExecutableItemCodeGenerator
	{
		public EscalationActionCodeGenerator(EscalationAction escalationAction, string contextType) : base(escalationAction, contextType)
		{
		}
	}
}
