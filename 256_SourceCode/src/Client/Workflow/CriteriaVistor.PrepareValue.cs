using SourceCode.Workflow.Client;
using System;

namespace SourceCode.Client.Workflow
{
	public sealed partial class CriteriaBuilder
	{
		private sealed partial class CriteriaVistor
		{
			/// <summary>
			/// A task status becomes the worklist status of the same name, which the server filters
			/// on; any other value is filtered on as it is.
			/// </summary>
			private static object PrepareValue(object value)
			{
				if (value is WorkflowTaskStatus status)
				{
					return (WorklistStatus)Enum.Parse(typeof(WorklistStatus), status.ToString());
				}

				return value;
			}
		}
	}
}
