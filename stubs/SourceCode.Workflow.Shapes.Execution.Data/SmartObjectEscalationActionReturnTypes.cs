// Stand-in for the return types of the data shape execution's SmartObject escalation action, which no part holds:
// the design shape stores the name of the first-item return as its default.
namespace SourceCode.Workflow.Shapes.Execution.Data
{
	public enum SmartObjectEscalationActionReturnTypes
	{
		FirstItem
	}
}
