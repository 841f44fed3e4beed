using System;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// How far a query search goes: from the filter's level down, and whether the queries
	/// themselves are listed beside the user groups.
	/// </summary>
	[Flags]
	public enum QuerySearchDeep
	{
		Nothing = 0,
		FilterBelowRoot = 1,
		IncludeQueries = 2
	}
}
