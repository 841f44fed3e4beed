/*
 * Two internal enums numbered from 0, so their default values are SingleMethodResult and None.
 */
using System;

namespace SourceCode.Workflow.Data.Resolvers
{
	internal enum MethodResult
	{
		SingleMethodResult,
		SingleMethodResultFromList,
		ListMethodResult
	}

	internal enum SingleItemOption
	{
		None,
		First,
		Last,
		Index,
		Max,
		Min
	}
}
