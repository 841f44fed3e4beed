using System;
using SourceCode.Install.Package.Actions.Database;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions.Authorization.K2UserManagement
{
	/// <summary>
	/// Enables/disables a K2 user
	/// </summary>
	public class ChangeUserState : SqlActionBase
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
			new TargetParameter("State", true)
			{
				Required = true,
				DefaultValue = UserState.Enable,
			}
		};

		/// <summary>
		/// Executes the SQL.
		/// </summary>
		public override void ExecuteSql(Target target)
		{
			var targetUserState = (UserState)Enum.Parse(typeof(UserState), target.GetValue(this.TargetParameters["State"]));
			ChangeState(target.GetValue(this.TargetParameters["User"]), targetUserState, this.ConnectionString);
		}

		/// <summary>
		/// Executes the SQL change the state on the given user.
		/// </summary>
		public static void ChangeState(string user, UserState state, string connectionString)
		{
			Logging.Log.Write($"User: {user}");
			Logging.Log.Write($"State: {state}");

			// Type 1 limits the update to user identities. UserState values map straight to the
			// Enabled column: Disable is 0 and Enable is 1. An unknown FQN updates no rows and
			// raises no error.
			ExecuteQueryAndFailOnException($"UPDATE [Identity].[Identity] SET [Enabled] = {(int)state} WHERE [FQN] = '{UserHelper.EscapeSqlLiteral(user)}' AND [Type] = 1", connectionString);
		}
	}
}
