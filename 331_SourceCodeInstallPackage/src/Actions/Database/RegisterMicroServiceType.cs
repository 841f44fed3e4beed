/*
 * Inserts a service type row into [HostServer].[ServiceType], or updates it when the ID already
 * exists. Execute passes the bound tokens to the static Register, which runs one MERGE over a
 * single-row seed. Register reports failure through DBQuery.LastException and a false result, not
 * through an exception.
 */
#region

using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;

#endregion

namespace SourceCode.Install.Package.Actions.Database
{
	public class RegisterMicroServiceType : SimpleAction
	{
		public RegisterMicroServiceType.Tokens InputTokens = new RegisterMicroServiceType.Tokens();

		public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;
		
		public class Tokens : SqlTokenPayload
		{
			[InputParameter("DisplayName")]
			[Required]
			public string DisplayName { get; set; }
			
			[InputParameter("Enabled")]
			[Default(true)]
			public bool Enabled { get; set; }
			
			[InputParameter("Endpoint")]
			[Default("NULL")]
			public string Endpoint { get; set; }
			
			[InputParameter("ServiceID")]
			[Required]
			public string ServiceID { get; set; }
			
			[InputParameter("TimeoutInMinutes")]
			[Default(5)]
			public int TimeoutInMinutes { get; set; }

		}

		public override bool Execute() => Register(InputTokens.ServiceID, InputTokens.DisplayName, InputTokens.Endpoint, InputTokens.Enabled, InputTokens.TimeoutInMinutes, InputTokens.ConnectionString);

		/// <summary>
		/// ID, DisplayName and Endpoint are sent as parameters, with null replaced by an empty
		/// string. Enabled and TimeoutInMinutes are formatted into the SQL text as literals; since
		/// one is 1 or 0 and the other an int, only numeric text goes in. Returns true when
		/// LastException is empty; otherwise it logs the error and returns false.
		/// </summary>
		public static bool Register(string serviceID, string displayName, string endPoint, bool enabled, int timeOutInMinutes, string connectionString)
		{
			// Enabled becomes the literal 1 or 0, so true gives "[Enabled] = 1".
			var enabledValue = enabled ? "1" : "0";
			// The MERGE matches on ID. No match inserts all five columns; a match overwrites
			// DisplayName, Endpoint, Enabled and TimeoutInMinutes, and writes ID with its own
			// value. Example: Register("x", "X", null, false, 5, cs) stores Endpoint as an empty
			// string, Enabled as 0 and the timeout as 5.
			DBQuery.RunQuery(
			   $@"WITH [SeedData] AS
                           (
	                           SELECT
		                           [ID] = @ID,
		                           [DisplayName] = @DisplayName,
		                           [Endpoint] = @Endpoint,
		                           [Enabled] = {enabledValue},
		                           [TimeoutInMinutes] = {timeOutInMinutes}
                           )
                           MERGE INTO
	                           [HostServer].[ServiceType] AS [target]
                           USING
	                           [SeedData] AS [source]
                           ON
	                           [source].[ID] = [target].[ID]
                           WHEN NOT MATCHED THEN
                           INSERT
                           (
	                           [ID],
	                           [DisplayName],
	                           [Endpoint],
	                           [Enabled],
	                           [TimeoutInMinutes]
                           )
                           VALUES
                           (
	                           [source].[ID],
	                           [source].[DisplayName],
	                           [source].[Endpoint],
	                           [source].[Enabled],
	                           [source].[TimeoutInMinutes]
                           )
                           WHEN MATCHED THEN UPDATE
                           SET
	                           [target].[ID] = [source].[ID],
	                           [target].[DisplayName] = [source].[DisplayName],
	                           [target].[Endpoint] = [source].[Endpoint],
	                           [target].[Enabled] = [source].[Enabled],
	                           [target].[TimeoutInMinutes] = [source].[TimeoutInMinutes];
                           ", connectionString, 5, true, CommandType.Text,
			   new SqlParameter("@ID", (object)serviceID ?? string.Empty),
			   new SqlParameter("@DisplayName", (object)displayName ?? string.Empty),
			   new SqlParameter("@Endpoint", (object)endPoint ?? string.Empty));

			if(string.IsNullOrEmpty(DBQuery.LastException))
				return true;

			Log.WriteError(DBQuery.LastException);
			return false;
		}

		public override bool Populate(Target target) => InputTokens.Load(target);
    }
}
