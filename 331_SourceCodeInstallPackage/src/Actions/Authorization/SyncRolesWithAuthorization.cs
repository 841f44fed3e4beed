/*
 * Runs the SyncRolesWithAuthorization stored procedure once against a SQL connection string and
 * reports the outcome as a boolean. Start and finish are logged around the call.
 */
using System;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using CommonAttribute = SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.Package.Actions.Authorization
{
	/// <summary>
	/// Refresh the link between roles and users in authorization with users in roles.
	/// </summary>
	public class SyncRolesWithAuthorization : ActionBase
	{
		/// <summary>
		/// Sets the target parameters.
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("ConnectionString", true)
			{
				Required = true,
				DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
				DesiredvalueType = DesiredValueType.SqlConnectionString,
			}
		};

		/// <summary>
		/// Executes the specified target.
		/// </summary>
		/// <returns></returns>
		public override bool Execute(Target target)
		{
			Logging.Log.WriteIndent(string.Format("Start SyncRolesWithAuthorization '{0}'", target?.ID));

			bool success = false;
			try
			{
				// A null target gets past the logging through the ?. operator, but GetValue then
				// throws, and the catch turns that into false.
				var connectionString = target.GetValue(this.TargetParameters["ConnectionString"]);

				var sql = "EXEC [Identity].[SyncRolesWithAuthorization] NULL, NULL;";
				var count = DBQuery.RunQuery(sql, connectionString);

				// A non-empty DBQuery.LastException is treated as failure and rethrown, so the
				// catch below logs it and returns false.
				if (!string.IsNullOrEmpty(DBQuery.LastException))
				{
					throw new Exception(DBQuery.LastException);
				}

				success = true;
			}
			catch (Exception ex)
			{
				Logging.Log.WriteError(string.Format("Failed: {0}", ex));

				success = false;
			}

			Logging.Log.WriteUnindent(string.Format("Finish SyncRolesWithAuthorization '{0}'. Successful: {1}", target?.ID, success));
			return success;
		}
	}
}
