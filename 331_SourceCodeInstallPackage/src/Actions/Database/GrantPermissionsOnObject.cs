/*
 * Grants a permission on a database object to a user. Check asks GrantKeyControl whether
 * permissions should be granted for this user and database. Execute builds a GRANT statement from
 * the tokens, runs it, and throws when DBQuery records an error.
 */
#region

using System;
using System.Data.SqlClient;

using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;

#endregion

namespace SourceCode.Install.Package.Actions.Database
{
	public class GrantPermissionsOnObject : AnalyzableAction
	{
		public readonly Tokens  InputTokens = new Tokens();

		public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

		public override bool Check() => GrantKeyControl.ShouldGrantPermissions(InputTokens.User, InputTokens.DbName, InputTokens.ConnectionString);

		public override bool Execute()
		{
			// The user name is wrapped in brackets with each "]" doubled, so a]b becomes [a]]b].
			// Permission and Object are inserted into the statement as given.
			DBQuery.RunQuery($"GRANT {InputTokens.Permission} " +
			                 $"ON {InputTokens.Object} " +
			                 $"TO [{InputTokens.User?.Replace("]", "]]")}]", InputTokens.ConnectionString);

			if(!string.IsNullOrEmpty(DBQuery.LastException))
				throw new Exception($"Unable to grant permissions: {DBQuery.LastException}");

			return true;
		}

		public override bool Populate(Target target) => InputTokens.Load(target);

		public class Tokens : SqlTokenPayload
		{
			[InputParameter("Object")]
			[Required]
			public string Object { get; set; }

			[InputParameter("Permission")]
			[Default("ALL")]
			[Required]
			public string Permission { get; set; }

			[InputParameter("User")]
			[Default("[USERSNAME]")]
			[Required]
			public string User { get; set; }
		}
	}
}
