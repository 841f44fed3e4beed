namespace SourceCode.Install.SQL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    using Microsoft.SqlServer.Management.Common;
    using Microsoft.SqlServer.Management.Smo;

    using SourceCode.Install.Logging;
    using SourceCode.Install.Reflection;
    using SourceCode.Install.Windows;
    using Settings = SourceCode.Install.Settings;

	public static class DBQuery
	{
		/// <summary>
		/// False transient faults message.
		/// </summary>
		private static readonly string[] RetryMessages = new[]
		{
			"A network-related or instance-specific error occurred",
			"A connection was successfully established with the server, but",
			"Failed to connect to server",
			"A transport-level error has occurred when receiving results from the server",
			"A severe error occurred on the current command"
			};

		/// <summary>
		/// The last exception
		/// </summary>
		public static string LastException;

		/// <summary>
		/// Gets the script sections.
		/// </summary>
		/// <param name="script">The script.</param>
		/// <returns></returns>
		public static List<string> GetScriptSections(string script)
		{
			// The trailing space lets a final GO still match \sGO\s. GO must stand alone between
			// whitespace, so GO; or GOTO will not split.
			return Regex.Split(script.Trim() + " ", @"\sGO\s").ToList();
		}

		/// <summary>
		/// Determines whether the specified connection string is a sql connection string.
		/// </summary>
		/// <param name="connectionstring">The connection string.</param>
		/// <returns></returns>
		[CommonAttribute.AvailableAsVariable]
		public static bool IsSqlConnectionString(string connectionstring)
		{
			var connection = new SqlConnectionStringBuilder(connectionstring);
			return ((connection.Authentication == SqlAuthenticationMethod.SqlPassword));
		}

		/// <summary>
		/// Gets the script sections from file.
		/// </summary>
		/// <param name="fileName">Name of the script file.</param>
		/// <returns></returns>
		public static List<string> GetScriptSectionsFromFile(string fileName)
		{
			return Regex.Split(File.ReadAllText(fileName).Trim() + " ", @"\sGO\s").ToList();
		}

		/// <summary>
		/// Gets the variable from db.
		/// </summary>
		/// <param name="tokenName">Name of the token.</param>
		/// <param name="connection">The connection.</param>
		/// <returns>The variable value.</returns>
		[CommonAttribute.AvailableAsVariable("GetVarFromDb")]
		public static string GetVariableFromDb(string tokenName, string connection)
		{
			if (!tokenName.StartsWith("[") || !tokenName.EndsWith("]"))
			{
				Log.Write(string.Format("Token name {0} not in form [*]. Assuming token was replaced before call, returning as value.", tokenName));
				return tokenName;
			}

			var results = DBQuery.RunQuery(string.Format(DBSnippets.GetVarFromDB, DatabaseVariableHelper.StandardizeSQLValue(tokenName)), connection);
			string value;
			if (!results.Empty)
			{
				value = results.FirstResult;
			}
			else
			{
				// No plain row: the token is looked up in this machine's XML block instead, keyed
				// by Environment.MachineName.
				GetVariablesFromMachineVariable(connection).TryGetValue(tokenName, out value);
			}

			return value ?? string.Empty;
		}

		/// <summary>
		/// Gets the database value.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <returns>
		/// The database value
		/// </returns>
		[CommonAttribute.AvailableAsVariable]
		public static string GetDatabaseValue(string query, string connectionString)
		{
			var value = RunQuery(query, connectionString).FirstResult;
			if(string.IsNullOrEmpty(value))
			{
				value = string.Empty;
			}

			return value;
		}

		/// <summary>
		/// Runs the query using the connection.
		/// </summary>
		/// <param name="queryStrings">The query strings.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <returns></returns>
		public static bool RunQuery(List<string> queryStrings, string connectionString)
		{
			foreach (var queryString in queryStrings)
			{
				RunQuery(queryString, connectionString);
				// Each single-query call resets LastException, so this sees only the segment just
				// run; segments already run are not undone.
				if (!string.IsNullOrEmpty(LastException))
				{
					Log.WriteError("Error running scriptFile segment: {0}", LastException);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Runs the query using the provided connection.
		/// </summary>
		/// <param name="queryString">The query string.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="retryCount">The retry count.</param>
		/// <returns></returns>
		public static DBQueryResultList RunQuery(string queryString, string connectionString, int retryCount = 5)
		{
			var retryableExecution = new RetryableExecution
			{
				RetryMethod = RunQueryRetryable,
				RetryCount = retryCount,
				RetryExceptionMessages = RetryMessages,

				Parameters = new Dictionary<string, string>
				{
					{"queryString", queryString},
					{"connectionString", connectionString}
				}
			};

			//Execute
            var queryResultList = (DBQueryResultList)retryableExecution.Execute() ?? new DBQueryResultList();

			//Catch Last Exception
			LastException = retryableExecution.LastException == null ? null : retryableExecution.LastException.ToString();

			return queryResultList;
		}

		/// <summary>
		/// Runs the query with its parameters. With throwOnError, the last failure is thrown once the retries are
		/// spent; otherwise an empty list is returned, as by the other overload.
		/// </summary>
		public static DBQueryResultList RunQuery(string queryString, string connectionString, int retryCount, bool throwOnError, CommandType commandType = CommandType.Text, params SqlParameter[] sqlParameters)
		{
			var retryableExecution = new RetryableExecution
			{
				RetryMethod = parameters => RunQueryRetryable(queryString, connectionString, commandType, sqlParameters),
				RetryCount = retryCount,
				RetryExceptionMessages = RetryMessages
			};

			var queryResultList = (DBQueryResultList)retryableExecution.Execute();
			LastException = retryableExecution.LastException == null ? null : retryableExecution.LastException.ToString();
			if (queryResultList == null && throwOnError && retryableExecution.LastException != null)
			{
				throw retryableExecution.LastException;
			}

			return queryResultList ?? new DBQueryResultList();
		}

		/// <summary>
		/// Runs the query with its parameters, failing quietly as the first overload does.
		/// </summary>
		public static DBQueryResultList RunQuery(string queryString, string connectionString, CommandType commandType, SqlParameter[] parameters)
		{
			return RunQuery(queryString, connectionString, 5, false, commandType, parameters);
		}

		/// <summary>
		/// True when the text parses as a connection string that names a server.
		/// </summary>
		public static bool IsValidConnectionString(string connectionString)
		{
			try
			{
				return !string.IsNullOrEmpty(connectionString) && !string.IsNullOrEmpty(new SqlConnectionStringBuilder(connectionString).DataSource);
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		public static SqlConnectionStringBuilder GetConnectionStringBuilder(string connectionString)
		{
			return new SqlConnectionStringBuilder(connectionString ?? string.Empty);
		}

		/// <summary>
		/// The same server and credentials, on the master database.
		/// </summary>
		public static string GetMasterConnectionString(string connectionString)
		{
			var builder = GetConnectionStringBuilder(connectionString);
			builder.InitialCatalog = "master";
			return builder.ToString();
		}

		/// <summary>
		/// Executes the transactional script.
		/// </summary>
		/// <param name="scriptFile">The script file.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="retryCount">The retry count.</param>
		/// <returns></returns>
		public static bool ExecuteTransactionalScript(string scriptFile, string connectionString, int retryCount = 5, int retryDelay = Settings.DefaultRetryDelay)
		{
			//Create Retry execution
			var retryableExecution = new RetryableExecution
			{
				RetryMethod = ExecuteRetryableTransactionalScript,
				RetryCount = retryCount,
				RetryDelay = retryDelay,
				RetryExceptionMessages = RetryMessages,

				Parameters = new Dictionary<string, string>
				{
					{"scriptFile", scriptFile},
					{"connectionString", connectionString}
				}
			};

			//Execute
			retryableExecution.Execute();

			//Test for success

			bool success = (retryableExecution.RetrySucceeded || (retryableExecution.LastException == null));
			if (!success)
			{
                LastException = retryableExecution.LastException.ToString();
				Log.Write("File: " + scriptFile);
				Log.Write("ConnectionString: " + connectionString);
				if (retryableExecution.LastException.InnerException != null)
				{
					Log.Write(
						string.Format(
							"Inner exception: {0}", 
							retryableExecution.LastException.InnerException.Message));
				}
			}

			return success;
		}

		/// <summary>
		/// Clears the pools.
		/// </summary>
		public static void ClearPools()
		{
			Log.Write("Clear all SQL connection pools.");
			SqlConnection.ClearAllPools();
		}

		/// <summary>
		/// Runs the query.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <returns></returns>
		private static DBQueryResultList RunQueryRetryable(Dictionary<string, string> parameters)
		{
			// An empty string marks success; RunQuery turns it into null from the retry outcome.
			LastException = string.Empty;

			//Local variables
			var sqlString = parameters["queryString"];
			var connectionString = parameters["connectionString"];
			Log.WriteSpecial("Query: " + sqlString);
			var results = new DBQueryResultList();

			if (string.IsNullOrEmpty(sqlString))
			{
				Log.Write("Query is empty. Skip execution.");
				return results;
			}

			//Run the query
			using (var con = new SqlConnection(connectionString))
			{
				//Open connection
				con.Open();
				using (
					var cmd = con.CreateCommand())
				{
					cmd.Connection = con;
					cmd.CommandText = sqlString;
					cmd.CommandType = System.Data.CommandType.Text;
					cmd.CommandTimeout = Settings.VeryLongProcessTimeoutInSeconds;
					var reader = cmd.ExecuteReader();

					// Rows from every result set are added to one flat list, so a batch holding
					// several SELECTs mixes their rows.
					do
					{
						while (reader.Read())
						{
							//Initialize row
							results.Add(new DBQueryResultRow(ref reader));
						}
					}
					while (reader.NextResult());

					//Logging
					Log.Write(string.Format("Return {0} results", results.Count));
				}
			}

			return results;
		}

		/// <summary>
		/// Runs the query with its parameters; the parameters are released afterwards, so a retry can add them again.
		/// </summary>
		private static DBQueryResultList RunQueryRetryable(string sqlString, string connectionString, CommandType commandType, SqlParameter[] sqlParameters)
		{
			Log.WriteSpecial("Query: " + sqlString);
			var results = new DBQueryResultList();

			using (var con = new SqlConnection(connectionString))
			using (var cmd = new SqlCommand(sqlString, con) { CommandType = commandType, CommandTimeout = Settings.VeryLongProcessTimeoutInSeconds })
			{
				cmd.Parameters.AddRange(sqlParameters);
				try
				{
					con.Open();
					var reader = cmd.ExecuteReader();
					do
					{
						while (reader.Read())
						{
							results.Add(new DBQueryResultRow(ref reader));
						}
					}
					while (reader.NextResult());
				}
				finally
				{
					cmd.Parameters.Clear();
				}
			}

			Log.Write(string.Format("Return {0} results", results.Count));
			return results;
		}

		/// <summary>
		/// Executes the transactional script.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <returns></returns>
		private static object ExecuteRetryableTransactionalScript(Dictionary<string, string> parameters)
		{
			//Local Variables
			var connectionString = parameters["connectionString"];
			var scriptFile = parameters["scriptFile"];
			LastException = string.Empty;

			//Build basic connection
			var sqlBuilder = new SqlConnectionStringBuilder(connectionString)
							 {
								 Pooling = false
							 };

			//Check script file path
			if (!File.Exists(scriptFile))
			{
				throw new FileNotFoundException("Could not find script: " + scriptFile);
			}

			// Find path to the logs
			var traceFile = Log.Logger == null ? DefaultFolderPaths.CurrentFolder : (Log.Logger as InstallTrace)?.TraceFile;
			var directoryPath = Path.GetDirectoryName(traceFile);

			// Make sure directory path has value before proceeding
			if (string.IsNullOrEmpty(directoryPath))
			{
				directoryPath = Path.GetTempPath();
			}

			// Save script backup
			var script = Path.GetFileName(scriptFile);
			var scriptPath = Path.Combine(directoryPath, @"Snapshots\" + script);
			// The snapshot is written before execution and removed on rollback, so a kept snapshot
			// implies a committed script.
			SaveScriptSnapshot(scriptPath, File.ReadAllText(scriptFile));

			//Process script
			var success = false;
			var server = new Server(new ServerConnection(new SqlConnection(sqlBuilder.ConnectionString)));
			server.ConnectionContext.StatementTimeout = Settings.VeryLongProcessTimeoutInSeconds;
			Log.Write("Executing scriptFile...");

			//Start transaction
			server.ConnectionContext.BeginTransaction();
			try
			{
				//Execute script
				server.ConnectionContext.ExecuteNonQuery(File.ReadAllText(scriptFile, Encoding.Unicode));
				server.ConnectionContext.CommitTransaction();
				success = true;
			}
            catch
			{
				server.ConnectionContext.RollBackTransaction();
				Log.Write("Finished executing scripts. Exception occurred. Successfully rolled back.");

				// Remove the snapshot which was saved before processing, if processing was not successful
				IO.IOHelper.DeleteFile(scriptPath);

				// Re-throw the exception to allow retrying
				throw;
			}

			Log.Write("Finished executing scriptFile. Result = " + success);
			return success;
		}

		/// <summary>
		/// Saves the script snapshot.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="scriptSnapshot">The script snapshot.</param>
		private static void SaveScriptSnapshot(string path, string scriptSnapshot)
		{
			Log.Write("Save scriptFile snapshot");
			var directory = Path.GetDirectoryName(path);

			// Snapshots go into a Snapshots folder beside the trace log, or under the temp folder
			// when there is no log path.
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			try
			{
				File.WriteAllText(path, scriptSnapshot, Encoding.Unicode);
			}
			catch
			{
				Log.Write("Could not save snapshot.");
			}

			// This runs even when the write failed, so it zips whatever is at the path.
			Log.WriteSpecial("<Snapshot>{0}</Snapshot>", IO.ZipString.ZipFile(path));
		}

		/// <summary>
		/// Gets the variables from machine variable.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <returns>A name value dictionary with each entry as a variable name and value pair.</returns>
		private static Dictionary<string, string> GetVariablesFromMachineVariable(string connectionString)
		{
			Log.Write("Start getting machine variables.");
			var variables = new Dictionary<string, string>();

			var machineVariableQuery = $"SELECT [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '[{Environment.MachineName}]'";
			var machineConfiguration = RunQuery(machineVariableQuery, connectionString).FirstResult;

			if (string.IsNullOrEmpty(machineConfiguration))
			{
				Log.Write($"The machine variable for {Environment.MachineName} does not exists.");
				return variables;
			}

			try
			{
				Log.Write("Parsing machine variable xml: {0}", machineConfiguration);
				var xml = XElement.Parse(machineConfiguration);

				Log.Write("Converting xml to a dictionary.");
				// Duplicate names keep only the first value. An element without a Name gives a
				// null key, which makes ToDictionary throw and the catch return an empty
				// dictionary.
				variables = xml.Elements()
							  .ToLookup(
								  element => element.Attribute("Name")?.Value,
								  element => element.Attribute("Value")?.Value)
							  .ToDictionary(group => group.Key, group => group.FirstOrDefault());
			}
			catch (Exception exception)
			{
				Log.Write("Could not retrieve machine variables. Exception: {0}", exception.Message);
			}

			Log.Write("Done getting machine variables");
			return variables;
		}

		/// <summary>
		/// The message of the last failed connection test.
		/// </summary>
		public static string LastExceptionMessage;

		/// <summary>
		/// True when the last query ended in an error.
		/// </summary>
		public static bool LastExecutionFailed => !string.IsNullOrEmpty(LastException);

		private static readonly HashSet<string> TestedConnections = new HashSet<string>();

		/// <summary>
		/// True when the connection opens, trying up to retryCount times. A connection that opened
		/// once is not tried again unless force is set.
		/// </summary>
		public static bool TestConnection(string connectionString, bool force = false, int retryCount = 1)
		{
			if (!force && TestedConnections.Contains(connectionString ?? string.Empty))
				return true;

			for (int attempt = 1; attempt <= Math.Max(1, retryCount); attempt++)
			{
				try
				{
					using (var connection = new SqlConnection(connectionString))
					{
						connection.Open();
					}
					TestedConnections.Add(connectionString);
					return true;
				}
				catch (Exception ex)
				{
					LastException = ex.ToString();
					LastExceptionMessage = ex.Message;
					Log.Write("Connection test {0} of {1} failed: {2}", attempt, retryCount, ex.Message);
					if (attempt < retryCount)
						System.Threading.Thread.Sleep(Settings.DefaultRetryDelay);
				}
			}
			return false;
		}

		/// <summary>
		/// The compatibility level of the connection's database, or -1 when it cannot be read.
		/// </summary>
		public static int GetCompatiblityLevel(string connectionString)
		{
			var result = RunQuery("SELECT [compatibility_level] FROM sys.databases WHERE [name] = DB_NAME()", connectionString);
			return int.TryParse(result?.FirstResult, out int level) ? level : -1;
		}

		public static string GetConnectionStringWithTrustServerCertificate(string connectionString)
		{
			var builder = GetConnectionStringBuilder(connectionString);
			builder.TrustServerCertificate = true;
			return builder.ToString();
		}

		public static string GetConnectionStringWithEncrypt(string connectionString)
		{
			var builder = GetConnectionStringBuilder(connectionString);
			builder.Encrypt = true;
			return builder.ToString();
		}

		/// <summary>
		/// The same server and credentials with no database named, so the login's default database is used.
		/// </summary>
		public static string GetConnectionStringWithNoCatalog(string connectionString)
		{
			var builder = GetConnectionStringBuilder(connectionString);
			builder.Remove("Initial Catalog");
			return builder.ToString();
		}
	}
}
