/*
 * Serializable type with no fields or behavior beyond a public parameterless constructor.
 */
using System;

namespace SourceCode.Workflow.Management
{
	[Serializable()]
	public class ExpressionBuilder
	{
		public ExpressionBuilder()
		{
		}
	}

	
}
