/*
 * Base type for filters that And and Not accept as operands.
 */
namespace SourceCode.SmartObjects.Client.Filters
{
	#region LogicalFilter

	public abstract class LogicalFilter : Filter
	{
	}

	#endregion
}
