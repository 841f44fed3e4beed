using System;

namespace SourceCode.Install.Package.Actions.Authorization.K2UserManagement
{
	/// <summary>
	/// Contains methods to work with K2 users.
	/// </summary>
	public static class UserHelper
	{
		/// <summary>
		/// Deletes/disables a user from all servers and tables.
		/// </summary>
		public static bool WipeUser(string user, string connectionString)
		{
			var success = true;
			try
			{
				// The steps run in order and the first one that throws stops the rest, so the user
				// may end up only partly wiped.
				ChangeUserState.ChangeState(user, UserState.Disable, connectionString);
				CustomUmUser.DeleteUser(user, connectionString);
				ServerUser.RemoveServerUser(user, connectionString);
				// The mapping lists are fixed pipe lists that RemoveMapping splits into one delete
				// per action.
				ApplicationActionMapping.RemoveMapping(user, "publish|delete", "SmartObjects", "SmartObjects", connectionString);
				ApplicationActionMapping.RemoveMapping(user, "create|delete|update", "smartbox", "SmartBoxService", connectionString);
			}
			catch (Exception ex)
			{
				Logging.Log.Write($"Unable to wipe user: {ex}");
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Escapes a value for use inside a quoted SQL string literal.
		/// </summary>
		internal static string EscapeSqlLiteral(string value)
		{
			// A null input gives null back. Doubling quotes only protects values that sit inside
			// single-quoted literals.
			return value?.Replace("'", "''");
		}

		/// <summary>
		/// Escapes a value for use inside a bracketed SQL identifier.
		/// </summary>
		internal static string EscapeSqlIdentifier(string value)
		{
			// Doubling ] only protects values that sit inside square brackets.
			return value?.Replace("]", "]]");
		}
	}
}
