/*
 * Bit flags: Number is 2, String 4 and Boolean 8, so NumberOrString is 6 and Anything 14.
 */
using System;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1
{
	public enum ResultType
	{
		Invalid = 0,
		Number = (1 << 1),
		String = (1 << 2),
		Boolean = (1 << 3),
		NumberOrString = Number | String,
		Anything = Number | String | Boolean
	}
}
