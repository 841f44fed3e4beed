/*
 * Exposes a process instance ID, a log message type and a data dictionary, and queues SQL
 * commands.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using SourceCode.Workflow.LogExtensions;

namespace SourceCode.Workflow.Runtime
{
	public interface IK2LogServiceContext
	{
		int ProcInstID { get; }
		LogType MessageType { get; }
		IDictionary<string, object> Data { get; }
		void Enqueue(SqlCommand command);
	}
}
