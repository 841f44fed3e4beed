/*
 * Grants server user rights through the AddServerUser method of its base class instead of direct
 * SQL, and turns every failure into a false result. ExecuteTarget parses all target parameters
 * inside one try block. Bad parameter text, a false return or an exception all end as an
 * unsuccessful, logged run.
 */
using System;
using SourceCode.Install.Package.Targets;
using CommonAttribute = SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.Package.Actions.Authorization.K2UserManagement
{
	/// <summary>
	/// Creates or removes a user from Server.ServerUser
	/// User needs adminrights in order to see ServerManager
	/// HasExportRights is not used, so just exclude it
	/// Only users with HasImpersonateRights can see management API
	/// </summary>
	public class ServerUserApi : AuthorizationBase
	{
		/// <summary>
		/// Sets the target parameters.
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("User", true)
			{
				Required = true,
				DesiredvalueType = DesiredValueType.User,
			},
			new TargetParameter("Action", true)
			{
				Required = true,
				DefaultValue = ServerUserAction.Create,
			},
			new TargetParameter("HasAdminRights", true)
			{
				Required = true,
				DefaultValue = false,
			},
			new TargetParameter("HasExportRights", true)
			{
				Required = true,
				DefaultValue = false,
			},
			new TargetParameter("HasImpersonateRights", true)
			{
				Required = true,
				DefaultValue = false,
			}
		};

		/// <summary>
		/// Executes the target
		/// </summary>
		public override bool ExecuteTarget(Target target)
		{
			Logging.Log.WriteIndent("Start.");

			bool success = false;
			// These are set before the try so the error log can name them even when parsing fails;
			// in that case the log reports Create and an empty user.
			ServerUserAction action = ServerUserAction.Create;
			string user = string.Empty;
			try
			{
				user = target.GetValue(this.TargetParameters["User"]);
				action = (ServerUserAction)Enum.Parse(typeof(ServerUserAction), target.GetValue(this.TargetParameters["Action"]));
				var admin = bool.Parse(target.GetValue(this.TargetParameters["HasAdminRights"]));
				var export = bool.Parse(target.GetValue(this.TargetParameters["HasExportRights"]));
				var impersonate = bool.Parse(target.GetValue(this.TargetParameters["HasImpersonateRights"]));

				switch (action)
				{
					case ServerUserAction.Create:
						success = this.AddServerUser(user, admin, export, impersonate);
						break;
					// Only Create is handled; Recreate and Delete throw NotSupportedException,
					// which the catch below logs and turns into false.
					case ServerUserAction.Recreate:
						throw new NotSupportedException();
					case ServerUserAction.Delete:
						throw new NotSupportedException();
				}
			}
			catch (Exception ex)
			{
				Logging.Log.WriteError($"Could not {action} {user}. Exception occurred: {ex}");

				success = false;
			}

			// The indent opened at the start is closed here on every path, because the catch
			// swallows the exception.
			Logging.Log.WriteUnindent(string.Format("Done. Successful: {0}", success));
			return success;
		}
	}
}
