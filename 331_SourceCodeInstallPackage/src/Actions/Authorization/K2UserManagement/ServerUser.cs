/*
 * Adds or removes a user in the Server user table through two stored procedures, and reports
 * whether such a user exists. ExecuteSql reads the target's User, Action and three rights flags,
 * then calls RemoveServerUser, CreateServerUser or both. For Recreate it calls them in that order.
 * ServerUserExists is static and takes its connection string from the variable store rather than
 * from an action instance.
 */
using System;
using System.Data;
using System.Linq;
using SourceCode.Install.Package.Actions.Database;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using CommonAttribute = SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.Package.Actions.Authorization.K2UserManagement
{
	/// <summary>
	/// Creates or removes a user from Server.ServerUser
	/// User needs adminrights in order to see ServerManager
	/// HasExportRights is not used, so just exclude it
	/// Only users with HasImpersonateRights can see management API
	/// </summary>
	public class ServerUser : SqlActionBase
	{
		/// <summary>
		/// Sets the target parameters.
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("User", true)
			{
				// These defaults are Recreate with every right granted; ServerUserApi declares the
				// same parameters but defaults to Create with every right off.
				Required = true,
				DesiredvalueType = DesiredValueType.User,
			},
			new TargetParameter("Action", true)
			{
				Required = true,
				DefaultValue = ServerUserAction.Recreate,
			},
			new TargetParameter("HasAdminRights", true)
			{
				Required = true,
				DefaultValue = true,
			},
			new TargetParameter("HasExportRights", true)
			{
				Required = true,
				DefaultValue = true,
			},
			new TargetParameter("HasImpersonateRights", true)
			{
				Required = true,
				DefaultValue = true,
			},
		};

		/// <summary>
		/// Executes the SQL
		/// </summary>
		public override void ExecuteSql(Target target)
		{
			var user = target.GetValue(this.TargetParameters["User"]);
			var action = (ServerUserAction)Enum.Parse(typeof(ServerUserAction), target.GetValue(this.TargetParameters["Action"]));
			// bool.Parse accepts only True or False, in any case and with surrounding whitespace;
			// any other text throws before the switch is reached.
			var admin = bool.Parse(target.GetValue(this.TargetParameters["HasAdminRights"]));
			var export = bool.Parse(target.GetValue(this.TargetParameters["HasExportRights"]));
			var impersonate = bool.Parse(target.GetValue(this.TargetParameters["HasImpersonateRights"]));

			switch (action)
			{
				case ServerUserAction.Create:
					CreateServerUser(user, admin, export, impersonate, this.ConnectionString);
					break;
				// Removing before saving means the rights given here replace whatever the user had
				// before; if the remove throws, the save does not run.
				case ServerUserAction.Recreate:
					RemoveServerUser(user, this.ConnectionString);
					CreateServerUser(user, admin, export, impersonate, this.ConnectionString);
					break;
				case ServerUserAction.Delete:
					RemoveServerUser(user, this.ConnectionString);
					break;
			}
		}

		/// <summary>
		/// Removes a user to Server.ServerUser
		/// </summary>
		public static void RemoveServerUser(string user, string connectionString)
		{
			Logging.Log.Write($"User: {user}");

			SqlActionBase.ExecuteQueryAndFailOnException(
				$"EXECUTE [Server].[kServerUserRemove] '{UserHelper.EscapeSqlLiteral(user)}'",
				connectionString);
		}

		/// <summary>
		/// Creates a user to Server.ServerUser
		/// </summary>
		public static void CreateServerUser(string user, bool canAdmin, bool canExport, bool canImpersonate, string connectionString)
		{
			Logging.Log.Write($"User: {user}");
			Logging.Log.Write($"Rights: Admin:{canAdmin}, Export: {canExport}, Impersonate: {canImpersonate}");

			// Each bool goes into the statement through string interpolation, so it appears in the
			// SQL as the text True or False.
			SqlActionBase.ExecuteQueryAndFailOnException(
				$"EXECUTE [Server].[kServerUserSave] '{UserHelper.EscapeSqlLiteral(user)}', {canAdmin}, {canExport}, {canImpersonate}",
				connectionString);
		}

		/// <summary>
		/// Checks whether a ServerUser already exists.
		/// </summary>
		[CommonAttribute.AvailableAsVariable()]
		public static bool ServerUserExists(string user)
		{
			Logging.Log.Write($"Check if '{user}' exists in [Server].[ServerUser]");

			// Any returned row counts as existing, and an empty result gives false; the connection
			// string comes from the HOSTSERVERCONNECTIONSTRING store variable.
			return DBQuery.RunQuery($"EXECUTE Server.kServerUsers '{UserHelper.EscapeSqlLiteral(user)}'", Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]")).Any();
		}
	}
}
