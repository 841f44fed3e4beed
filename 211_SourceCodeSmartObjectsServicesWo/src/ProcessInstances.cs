/*
 * A typed list of ProcessInstance objects built on CollectionBase, which also keeps the workflow
 * log DacSettings it was given. The string constructor builds those settings from a connection
 * string and passes them on.
 */
using SourceCode.Data;


using System.Collections;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
	/// <summary>
	/// Encapsulates a collection of ProcessInstances
	/// </summary>
	public class ProcessInstances : CollectionBase
	{
		private DacSettings _workflowLogDacSettings;

		public ProcessInstances(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
		{
		}

		public ProcessInstances(DacSettings workflowLogDacSettings)
		{
			_workflowLogDacSettings = workflowLogDacSettings;
		}

		public void Add(ProcessInstance item)
		{
			InnerList.Add(item);
		}

		public void Remove(ProcessInstance item)
		{
			// Removes only the first equal item, and does nothing if none matches.
			InnerList.Remove(item);
		}

		public ProcessInstance this[int i]
		{
			get
			{
				// An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
				return (ProcessInstance)InnerList[i];
			}
			set
			{
				InnerList[i] = value;
			}
		}
	}
}
