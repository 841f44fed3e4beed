using System;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Authoring
{
	public class Common
	{
		/// <summary>
		/// This will return if the component was busy installing at the time of the query.  If uninstalling components, a busy installation
		/// will directly impact the uninstall experience, this should not occur under normal circumstances.
		/// </summary>
		/// <param name="busyVariable">Variable in HostServer.Configuration with the Busy indicator, if found with data naming another machine, return true, otherwise false</param>
		public static bool ComponentBusy(string busyVariable, string connectionString, out string busyInfo)
		{
			SC_Trace.Write("Check if component is busy installing");
			SC_Trace.Write("busyVariable: {0}", busyVariable);
			SC_Trace.Write("connectionString supplied: {0}", !String.IsNullOrEmpty(connectionString));

			busyInfo = String.Empty;

			// Quotes are doubled so a token containing an apostrophe stays inside the SQL string
			// literal; a null token becomes an empty string rather than throwing.
			var safeBusyVariable = (busyVariable ?? String.Empty).Replace("'", "''");

			var result = DBQuery.RunQuery(String.Format("SELECT [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '{0}'", safeBusyVariable),connectionString, true);

			if(result.Empty)
			{
				SC_Trace.Write("No busy variable found");
				return false;
			}

			// A row that exists but holds no value counts as not busy, so clearing the value is
			// enough to release the lock.
			if(String.IsNullOrEmpty(result.FirstResult))
			{
				SC_Trace.Write("Busy variable found, but no data.  Assume configuration complete.");
				return false;
			}

			busyInfo = result.FirstResult;

			// The value is read as machine name first, then further fields after '|'; only the
			// first field is compared.
			string[] busyMachine = result.FirstResult.Split('|');

			// A leftover marker naming this machine means its own earlier run did not finish, so
			// it must not block the current run.
			if (busyMachine[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
			{
				SC_Trace.Write("Busy variable found matching the current machine, assume failure");
				return false;
			}

			return true;
		}
	}

}
