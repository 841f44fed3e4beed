/*
 * Writes every environment field value to the install log, joined with its field, type and
 * environment names and sorted by environment and then field name. Execute passes its connection
 * string to the static LogCurrentEnvironmentFields and always reports success. That static method
 * needs only a connection string, so it can be called without an action instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;

using DataRow = System.Data.DataRow;
using Target = SourceCode.Install.Package.Targets.Target;

namespace SourceCode.Install.Package.Actions.Database
{
	public class LogEnvironmentFields : SimpleDatabaseAction
	{
		public override bool Execute()
		{
			LogCurrentEnvironmentFields(InputTokens.ConnectionString);
			return true;
		}

		public static void LogCurrentEnvironmentFields(string connectionString)
		{
			Log.WriteIndent("Start LogCurrentEnvironmentFields");

			// Any exception thrown while querying or logging is written to the log instead of
			// propagating, and the closing unindent still runs.
			try
			{
				const string environmentFieldValues = "SELECT f.FieldId, t.FriendlyName, f.FieldName, f.FieldDescription, v.FieldValue, f.IsDefault, e.EnvironmentName " +
													  "FROM Environment.FieldValue AS v " +
													  "INNER JOIN Environment.Field AS f ON (v.FieldId = f.FieldId) " +
													  "INNER JOIN Environment.FieldType AS t ON (t.TypeId = f.TypeId) " +
													  "INNER JOIN Environment.Environment AS e ON (v.EnvironmentId = e.EnvironmentId) " +
													  "ORDER BY e.EnvironmentName, f.FieldName ";

				Log.Write("\n" + DBQuery.RunQuery(environmentFieldValues, connectionString));
			}
			catch(Exception exc)
			{
				Log.Write("Could not log current environment fields DB configuration: {0}", exc.ToString());
			}

			Log.WriteUnindent("End LogCurrentEnvironmentFields");
		}

	}
}
