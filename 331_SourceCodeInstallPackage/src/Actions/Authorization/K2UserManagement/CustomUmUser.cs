/*
 * Creates, deletes or recreates a user in the CustomUM tables through SQL run on the action's
 * ConnectionString. ExecuteSql reads the User, Password and Action values from the target and
 * dispatches to EnsureUserExists and DeleteUser. Each of those logs the user and sends one
 * statement through ExecuteQueryAndFailOnException.
 */
using System;
using System.Linq;
using SourceCode.Install.Package.Actions.Database;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions.Authorization.K2UserManagement
{
	/// <summary>
	/// Creates or removes a K2 Custom UM User
	/// </summary>
	public class CustomUmUser : SqlActionBase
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
				DefaultValue = ServerUserAction.Recreate,
			},
			new TargetParameter("Password", true)
			{
				Required = false,
			},
		};

		/// <summary>
		/// Executes the SQL.
		/// </summary>
		public override void ExecuteSql(Target target)
		{
			var user = target.GetValue(this.TargetParameters["User"]);
			var password = target.GetValue(this.TargetParameters["Password"]);
			var action = target.GetValue(this.TargetParameters["Action"]);
			// Enum.Parse works on the name text, so the Action value must spell Create, Recreate
			// or Delete; any other text makes Parse throw before any SQL runs.
			var resolvedAction = (CustomUmUserAction)Enum.Parse(typeof(CustomUmUserAction), action);

			switch (resolvedAction)
			{
				case CustomUmUserAction.Create:
					EnsureUserExists(user, password, this.ConnectionString);
					break;
				// Recreate deletes before it creates, so the create starts with no existing row;
				// if the delete throws, the create is never reached.
				case CustomUmUserAction.Recreate:
					DeleteUser(user, this.ConnectionString);
					EnsureUserExists(user, password, this.ConnectionString);
					break;
				case CustomUmUserAction.Delete:
					DeleteUser(user, this.ConnectionString);
					break;
			}
		}

		/// <summary>
		/// Creates a user in the customUM table if it doesn't already exist
		/// </summary>
		private static void EnsureUserExists(string user, string password, string connectionString)
		{
			Logging.Log.Write($"Ensure User: {user}");

			ExecuteQueryAndFailOnException(
				$"DECLARE @SystemPswd NVARCHAR(50) = N'{UserHelper.EscapeSqlLiteral(password)}'; " +
				$"EXEC [CustomUM].[CreateUser] N'{UserHelper.EscapeSqlLiteral(user)}', @SystemPswd, NULL, NULL, NULL, NULL, 1; ",
				connectionString);
		}

		/// <summary>
		/// Deletes a user
		/// </summary>
		public static void DeleteUser(string user, string connectionString)
		{
			Logging.Log.Write($"Delete user: {user}");

			// Keeps only the text after the last colon, so "Label:Name" deletes the row whose
			// UserName is "Name"; a value with no colon is used whole.
			user = user.Split(':').Last();

			ExecuteQueryAndFailOnException($"DELETE FROM [CustomUM].[User] WHERE [UserName] = '{UserHelper.EscapeSqlLiteral(user)}'", connectionString);
		}
	}
}
