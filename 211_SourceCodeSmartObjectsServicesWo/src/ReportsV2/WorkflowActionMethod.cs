using System.Runtime.Remoting.Messaging;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
	/// <summary>
	/// Methods for getting the valid/allowed actions for specific worklists
	/// </summary>
	internal enum WorkflowActionMethod
	{
		/// <summary>
		/// Values follow declaration order (0, 1, 2), so reordering changes them.
		/// </summary>
		List,
		Execute,
		GetAllValidActions,
	}
}
