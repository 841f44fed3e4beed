/*
 * Declares two sort orders, with Ascending as 0, the default value.
 */
namespace SourceCode.Forms.Management.Filters
{
	public enum SortDirection
	{
		Ascending,
		Descending,
	}
}
