using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
#if !NET_4_Higher
using System.Data.Common;
#endif
using SourceCode.Install.Logging;

namespace SourceCode.Install.SQL
{
	using static SourceCode.Install.Logging.CommonAttribute;

	public class SqlHelper
	{
		private static readonly Dictionary<string, bool> AzureConnections = new Dictionary<string, bool>();

		[AvailableAsVariable]
		public static bool IsAzure(string connection)
		{
			if (!AzureConnections.ContainsKey(connection))
			{
				// Use a regular expression to match "SQL Azure",  and make sure to not match "Microsoft SQL Azureuck" :-)
				DBQueryResultList result = DBQuery.RunQuery("SELECT @@VERSION", connection);
				if (!result.Empty)
					AzureConnections.Add(connection, Regex.IsMatch(result.FirstResult, @"Microsoft\sSQL\sAzure\b"));
			}

			return AzureConnections.ContainsKey(connection) && AzureConnections[connection];
		}

		[AvailableAsVariable]
		public static bool IsIntegratedConnection(string connection)
		{
			var builder = new SqlConnectionStringBuilder(connection);
			return builder.IntegratedSecurity;
		}

		[AvailableAsVariable]
		public static string GetSqlUserFromConnection(string connection)
		{
			var builder = new SqlConnectionStringBuilder(connection);

			if (builder.IntegratedSecurity)
				return $"{Environment.UserDomainName}\\{Environment.UserName}";

			return builder.UserID;
		}

		/// <summary>
		/// True when the connection's login is a member of the fixed server role (sysadmin, dbcreator...).
		/// </summary>
		public static bool UserInServerRole(string connection, string role)
		{
			DBQueryResultList result = DBQuery.RunQuery("SELECT IS_SRVROLEMEMBER(@role)", connection, System.Data.CommandType.Text, new[] { new SqlParameter("@role", role ?? string.Empty) });
			return result != null && result.FirstResult == "1";
		}

		internal static string EscapeLiteral(string value)
		{
			return value?.Replace("'", "''");
		}

		internal static string QuoteIdentifier(string name)
		{
			return name == null ? null : "[" + name.Replace("]", "]]") + "]";
		}
	}
}
