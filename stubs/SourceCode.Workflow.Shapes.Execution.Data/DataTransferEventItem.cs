// Stand-in for the data shape execution's data transfer event item, which no part holds: the design shape names
// this type as the runtime step the workflow server loads; the server that would run it is not here.
namespace SourceCode.Workflow.Shapes.Execution.Data
{
	public class DataTransferEventItem
	{
	}
}
