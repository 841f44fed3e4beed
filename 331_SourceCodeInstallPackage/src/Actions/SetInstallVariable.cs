/*
 * Writes one name/value pair into the [HostServer].[Configuration] table, updating the row whose
 * VariableToken matches or inserting a new row if none does. Execute reads the connection string,
 * name and value from the target, builds a single IF EXISTS/UPDATE/ELSE INSERT batch, runs it
 * through DBQuery and returns whether it succeeded, after logging.
 */
using System;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Package.Actions
{
	public class SetInstallVariable : ActionBase
	{
		public SetInstallVariable()
		{
		}

		public override bool Execute(ITarget target)
		{
			bool result = true;
			Log.WriteIndent("Start");

			Target t = target as Targets.Target;
			string connstring = t.GetValue(this.TargetParameters["ConnectionString"]);
			string paramName = t.GetValue(this.TargetParameters["VariableName"]);
			string paramValue = t.GetValue(this.TargetParameters["VariableValue"]);

			try
			{
				string cmdText;
				// Each single quote is doubled so the text fits inside the SQL string literals,
				// e.g. O'Brien becomes O''Brien. A null name or value becomes an empty string.
				string safeName = (paramName ?? string.Empty).Replace("'", "''");
				string safeValue = (paramValue ?? string.Empty).Replace("'", "''");

				//Attempt update first
				cmdText = $"IF EXISTS(SELECT * from [HostServer].[Configuration] where [VariableToken]='{safeName}') ";
				cmdText += $"BEGIN UPDATE[HostServer].[Configuration] SET [VariableValue] = N'{safeValue}' WHERE[VariableToken] = '{safeName}' END ELSE ";
				//Insert if this variable is missing (i.e. adding system settings)
				cmdText += $"BEGIN INSERT INTO[HostServer].[Configuration] ([VariableToken],[VariableValue])VALUES('{safeName}', N'{safeValue}') END ";

				DBQuery.RunQuery(cmdText, connstring);
				// DBQuery signals failure through LastException instead of throwing, so a
				// non-empty message is rethrown here to reach the catch and become a false result.
				if (!string.IsNullOrEmpty(DBQuery.LastException))
				{
					throw new Exception(DBQuery.LastException);
				}
			}
			catch (Exception ex)
			{
				result = false;
				Log.WriteError($"Could not set install setting: {ex}");
			}

			Log.WriteUnindent($"End: Result: {result}");
			return result;
		}

		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("ConnectionString", true)
			{
				DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
				DesiredvalueType = DesiredValueType.SqlConnectionString
			},
			new TargetParameter("VariableName", true) {Required = true},
			new TargetParameter("VariableValue", true) {Required = true}
		};

	}
}
