using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Install.Package.Actions.Database;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using CommonAttribute = SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.Package.Actions.Authorization.K2UserManagement
{
	/// <summary>
	/// Creates or removes a mapping between a user and an action in K2 authorization.
	/// Mapping new user/action will by default grant access to other users that already have explicit rights, unless overridden.
	/// Removing a mapping is supported without permission restrictions.
	/// Available actions are: View, ViewDetail, Publish
	/// </summary>
	public class ApplicationActionMapping : SqlActionBase
	{
		/// <summary>
		/// Sets the target parameters.
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("User", true)
			{
				// User has no Required flag, so the collection's default decides whether it may be
				// omitted.
				DesiredvalueType = DesiredValueType.User,
			},
			new TargetParameter("ActionName", true)
			{
				DefaultValue = "publish",
			},
			new TargetParameter("Action", true)
			{
				DefaultValue = ApplicationActionMappingAction.Create,
			},
			new TargetParameter("Application", true),
			new TargetParameter("Domain", true),
			new TargetParameter("OnlyAddIfOtherUserAlreadyHasExplicitRights", true)
			{
				Required = false,
				DefaultValue = false,
			}
		};

		/// <summary>
		/// Executes the SQL.
		/// </summary>
		public override void ExecuteSql(Target target)
		{
			// bool.Parse throws on anything other than true or false, which stops the action
			// instead of using a default.
			var onlyIfOtherUserAlreadyHasExplicitRights = bool.Parse(target.GetValue(this.TargetParameters["OnlyAddIfOtherUserAlreadyHasExplicitRights"]));
			var actionName = target.GetValue(this.TargetParameters["ActionName"]);
			var application = target.GetValue(this.TargetParameters["Application"]);
			var user = target.GetValue(this.TargetParameters["User"]);
			var domain = target.GetValue(this.TargetParameters["Domain"]);
			// An Action value that is not a member name or number of the enum makes Enum.Parse
			// throw.
			var opAction = (ApplicationActionMappingAction)Enum.Parse(typeof(ApplicationActionMappingAction), target.GetValue(this.TargetParameters["Action"]));

			// Each pipe-separated action is handled on its own, so with the condition check on,
			// one action can be mapped while another is skipped.
			var splittedActions = actionName.Split('|');
			foreach (string action in splittedActions)
			{
				switch (opAction)
				{
					case ApplicationActionMappingAction.Create:
						this.CreateMappingIfConditionMet(user, domain, onlyIfOtherUserAlreadyHasExplicitRights, action, application);
						break;
					case ApplicationActionMappingAction.Recreate:
						// Recreate removes first so the insert starts from no existing mapping; if
						// the condition then fails, the user is left with no mapping.
						RemoveMapping(user, action, application, domain, this.ConnectionString);
						this.CreateMappingIfConditionMet(user, domain, onlyIfOtherUserAlreadyHasExplicitRights, action, application);
						break;
					case ApplicationActionMappingAction.Delete:
						RemoveMapping(user, action, application, domain, this.ConnectionString);
						break;
				}
			}
		}

		/// <summary>
		/// If other user already has access (and given condition) -> create mapping.
		/// </summary>
		private void CreateMappingIfConditionMet(string user, string domain, bool checkRights, string actionName, string application)
		{
			var createMapping = true;
			// With the check off the mapping is always added; with it on, it is added only when
			// someone else already holds this exact action.
			if (checkRights)
			{
				createMapping = AnotherUserAlreadyHasActionRightsOnApplication(application, domain, user, actionName, this.ConnectionString);
			}

			if (createMapping)
			{
				AddMapping(user, actionName, application, domain, this.ConnectionString);
			}
		}

		/// <summary>
		/// Checks whether any user other than the given has the given rights (actionName)
		/// </summary>
		public static bool AnotherUserAlreadyHasActionRightsOnApplication(string applicationName, string domainName, string user, string actionName, string connectionString)
		{
			Logging.Log.Write($"Check if any user other than {user} has {actionName} rights on {domainName}:{applicationName}");

			// '*' returns every mapping of the application in the domain, and the rows are
			// filtered by user and action below.
			foreach (var row in DBQuery.RunQuery($"exec [HostServer].[SelectApplicationMappingsAuth]  '*', '{UserHelper.EscapeSqlLiteral(applicationName)}', '{UserHelper.EscapeSqlLiteral(domainName)}'", connectionString))
			{
				var action = row["ActionName"];

				var userOrRoleName = "";
				try
				{
					// A row carries either a UserName or a RoleName column; the indexer throws
					// when the column is missing, which selects the role name.
					userOrRoleName = row["UserName"];
				}
				catch
				{
					userOrRoleName = row["RoleName"];
				}

				// Roles are compared against the user name too, so a role with the same name as
				// the user is skipped as well.
				if (userOrRoleName.Equals(user, StringComparison.InvariantCultureIgnoreCase))
				{
					// Disregard user we are attempting to exclusively add rights for
					Logging.Log.WriteDebug($"Skip check for the current user.");
					continue;
				}

				if (!action.Equals(actionName, StringComparison.InvariantCultureIgnoreCase))
				{
					// disregard actions other than the name we are looking for
					Logging.Log.WriteDebug($"Skip check for diffirent action.");
					continue;
				}

				// at this point userOrRoleName != user and action == actionName
				Logging.Log.Write($"User {userOrRoleName} already has {action} rights.");

				return true;
			}

			// if code execution passes the loop above it means that no other user has the requested rights
			Logging.Log.Write("Found no other users that have the requested rights");

			return false;
		}

		/// <summary>
		/// Adds a user action mapping to hostserver
		/// </summary>
		public static void AddMapping(string user, string actionNames, string application, string domain, string connectionString)
		{
			Logging.Log.Write($"Add Action Mapping For User: {user}");
			Logging.Log.Write($"actionName: {actionNames}");
			Logging.Log.Write($"application: {application}");
			Logging.Log.Write($"domain: {domain}");

			var splittedActions = actionNames.Split('|');
			foreach (string actionName in splittedActions)
			{
				// The user goes inside a bracketed identifier, so it is escaped for ] rather than
				// for quotes.
				SqlActionBase.ExecuteQueryAndFailOnException(
							$"EXECUTE [HostServer].[InsertApplicationUserAndActionMapping] [{UserHelper.EscapeSqlIdentifier(user)}], '{UserHelper.EscapeSqlLiteral(actionName)}', '{UserHelper.EscapeSqlLiteral(application)}', '{UserHelper.EscapeSqlLiteral(domain)}'",
							connectionString);
			}
		}

		/// <summary>
		/// Removes a user action mapping to hostserver
		/// </summary>
		public static void RemoveMapping(string user, string actionNames, string application, string domain, string connectionString)
		{
			Logging.Log.Write($"Delete Action Mapping For User: {user}");
			Logging.Log.Write($"actionName: {actionNames}");
			Logging.Log.Write($"application: {application}");
			Logging.Log.Write($"domain: {domain}");

			var splittedActions = actionNames.Split('|');
			foreach (string actionName in splittedActions)
			{
				SqlActionBase.ExecuteQueryAndFailOnException(
							$"EXECUTE [HostServer].[DeleteApplicationUserAndActionMapping] [{UserHelper.EscapeSqlIdentifier(user)}], '{UserHelper.EscapeSqlLiteral(actionName)}', '{UserHelper.EscapeSqlLiteral(application)}', '{UserHelper.EscapeSqlLiteral(domain)}'",
							connectionString);
			}
		}
	}
}
