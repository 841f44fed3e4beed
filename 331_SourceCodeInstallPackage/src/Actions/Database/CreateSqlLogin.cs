/*
 * Creates a SQL Server login for a configured user. Populate loads the user, optional password and
 * connection string from a target, Check reports whether the login is still missing, and Execute
 * issues CREATE LOGIN. No password gives a Windows login; a password gives a SQL login.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;

namespace SourceCode.Install.Package.Actions.Database
{
	public class CreateSqlLogin : AnalyzableAction
	{
		public class Tokens: SqlTokenPayload
		{
			[InputParameter(nameof(User))]
			[Required]
			public string User { get; set; }

			[InputParameter("Password")]
			public string Password { get; set; }
		}

		public readonly Tokens InputTokens = new Tokens();

		public override TargetParameterCollection TargetParameters => this.InputTokens.TargetParameters;

		public static bool LoginDoesNotExist(string user, string connection)
		{
            // A backslash marks a Windows account such as DOMAIN\name, so the lookup also matches
            // by the SID SQL Server resolves for it, not only by the stored name.
            var sidCondition = user.Contains("\\")
                ? "sid = SUSER_SID(@user) OR" 
                    : string.Empty;
		    var query = $"IF EXISTS (SELECT 1 FROM sys.server_principals WHERE {sidCondition} name = @user ) SELECT 1 ";
		    var userParameter = new SqlParameter { ParameterName = "@user", Value = user };
			// The IF EXISTS selects a row only when a match exists, so an empty result means the
			// login is missing and Check returns true.
			return DBQuery.RunQuery(query, connection, commandType: CommandType.Text, parameters: new[] { userParameter }).Empty;
		}

		public override bool Check()
		{
			   return LoginDoesNotExist(InputTokens.User, InputTokens.ConnectionString);
		}

		public override bool Execute()
		{
			// Closing brackets are doubled so the name stays inside the quoted identifier: a]b
			// becomes [a]]b].
			string query = $"CREATE LOGIN [{InputTokens.User?.Replace("]", "]]")}] ";
			if (string.IsNullOrEmpty(InputTokens.Password))
			{
				query += "FROM WINDOWS";
			}
			else
			{
				// Single quotes are doubled for the string literal: O'k becomes N'O''k'.
				query += $"WITH PASSWORD=N'{InputTokens.Password.Replace("'", "''")}'";
			}

			DBQuery.RunQuery(query, InputTokens.ConnectionString);

			if (!string.IsNullOrEmpty(DBQuery.LastException))
			{
				Log.WriteError($"Could not create login: {DBQuery.LastException}");

				return false;
			}

			return true;
		}

		public override bool Populate(Targets.Target target)
		{
			return this.InputTokens.Load(target);
		}
	}
}
