/*
 * Declares two empty internal types whose only members are parameterless constructors.
 */
namespace SourceCode.Workflow.Design.References.Event
{
    internal class ExecutionOrderItem
    {
        public ExecutionOrderItem()
        {
        }

    }
    internal class ExecutionOrderItemCollection
    {
        public ExecutionOrderItemCollection()
        {
        }
    }
}
