/*
 * Reads and writes installer variables kept as token and value rows in the host server's
 * Configuration table, and loads them into the variable store. Tokens on the XML list share one
 * machine variable row whose value is an XML block of Var elements with Name and Value attributes.
 * Reads fetch that block and pick out the element; writes go through BuildXmlVariable, which
 * merges the value into the block before the upsert rewrites the whole row. Encrypted tokens are
 * read through the decrypting snippet first and written encrypted only when [USESQLENCRYPTION]
 * reads "true". Every query here goes through DBQuery.RunQuery, and results are read through
 * FirstResult, so a query with no rows reads as null.
 */
namespace SourceCode.Install.SQL
{
	using System;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Linq;
	using System.Security;
    using System.Xml;

    using SourceCode.Install.Logging;
	using SourceCode.Install.VariableStore;
	using SourceCode.Install.Windows;

	/// <summary>
	/// Database variable helper class
	/// </summary>
	public static class DatabaseVariableHelper
	{
		/// <summary>
		/// Gets the all variables from database.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <returns></returns>
		public static VariableCollection GetAllVariablesFromDatabase(string connectionString)
		{
			var variables = new VariableCollection();
			Log.WriteIndent("Start");

			var queryResultList = DBQuery.RunQuery("SELECT [VariableToken], [VariableValue] FROM [HostServer].[Configuration]", connectionString);
			// The first column is the token; row["VariableValue"] depends on the column name in
			// the select above.
			foreach (var row in queryResultList)
			{
				var variableToken = row.FirstValue;
				Log.Write(string.Format("Found: {0}", variableToken));

				// Ordinary tokens are read again one by one through GetVariableFromDb, so
				// encrypted ones come back decrypted instead of as the raw stored value. The
				// machine row is instead expanded into one variable per Var element.
				if (!variableToken.Equals(VariableHelper.MachineVariable, StringComparison.InvariantCultureIgnoreCase))
				{
					variables.Add(new Variable(variableToken, GetVariableFromDb(variableToken, connectionString), VariableType.InstallerVariable));
					continue;
				}

				Log.Write("Found machine variable. Parse XML");
				variables.AddRange(GetXmlVariables(row["VariableValue"]));
			}

			Log.WriteUnindent(string.Format("End.  Found: {0}", variables.Count));
			return variables;
		}

		/// <summary>
		/// Gets the variable from db.
		/// </summary>
		/// <param name="variableToken">The variable token.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="ignoreXml">if set to <c>true</c> [ignore XML].</param>
		/// <returns></returns>
		public static string GetVariableFromDb(string variableToken, string connectionString, bool ignoreXml = false)
		{
			var value = string.Empty;
			try
			{
				// A token on the XML list is looked up through the machine variable row, not
				// through a row of its own.
				var onMachineVariableList = !ignoreXml && VariableHelper.VariableOnXmlList(variableToken);
				var tokenToQuery = variableToken;
				if (onMachineVariableList)
				{
					tokenToQuery = VariableHelper.MachineVariable;
				}

				DBQueryResultList results = null;
				if (VariableHelper.EncryptedVariables.Contains(variableToken))
				{
					results = DBQuery.RunQuery(string.Format(DBSnippets.GetEncryptedVariable, StandardizeSQLValue(tokenToQuery)), connectionString);
					// A null here means the decrypting query gave no row, so results is reset and
					// the plain read below runs instead.
					if (results.FirstResult == null)
					{
						results = null;
						Log.Write("Value could not be decrypted try to get value as unencrypted.");
					}
				}

				if (results == null)
				{
					results = DBQuery.RunQuery($"SELECT [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '{StandardizeSQLValue(tokenToQuery)}'", connectionString);
				}

				if (onMachineVariableList && results.FirstResult == null)
				{
					Log.WriteDebug("No xml block exists for machine yet, try to get it from regular block.");
					// The recursive call passes ignoreXml, so it reads the token's own row and
					// cannot recurse again.
					value = GetVariableFromDb(variableToken, connectionString, true);
				}

				if (results.FirstResult != null)
				{
					if (onMachineVariableList)
					{
						var doc = new XmlDocument();
						doc.LoadXml(results.FirstResult);
						// For example, token [A] selects //Var[@Name='[A]'] anywhere in the block.
						var node = doc.SelectSingleNode(string.Format("//Var[@Name='{0}']", variableToken));
						if (node != null)
						{
							value = node.Attributes["Value"].Value;
						}
						
						// A missing element or an empty Value both fall back to the token's own
						// row.
						if (string.IsNullOrEmpty(value))
						{
							Log.WriteDebug("XML variable not in xml block, try to get it from regular block.");
							value = GetVariableFromDb(variableToken, connectionString, true);
						}
					}
					else
					{
						value = results.FirstResult;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, such as malformed XML in the block, is logged, and the value read
				// so far is returned; it starts as empty.
				Log.Write(string.Format("Could not get variable {0}, returning empty", ex));
			}

			VariableHelper.CheckVariableForRedaction(variableToken, value);
			Log.Write(string.Format("Return: {0} = {1}", variableToken, value));
			return value;
		}

		/// <summary>
		/// Gets the variables from XML file.
		/// </summary>
		/// <param name="xmlFile">The XML file.</param>
		/// <returns></returns>
		public static VariableCollection GetVariablesFromXmlFile(string xmlFile)
		{
			var variables = new VariableCollection();
			var doc = new XmlDocument();
			doc.Load(xmlFile);

			// "//add" matches add elements at any depth. Each one must carry a key attribute, and
			// its inner text becomes the value.
			var nodes = doc.DocumentElement.SelectNodes("//add");
			foreach (XmlNode node in nodes)
			{
				// This comparison is case-sensitive, while the database read above ignores case.
				if (node.Attributes["key"].Value != VariableHelper.MachineVariable)
				{
					variables.Add(new Variable(
					                   node.Attributes["key"].Value,
					                       node.InnerText,
					                       VariableType.InstallerVariable));
					continue;
				}

				variables.AddRange(GetXmlVariables(node.InnerText));
			}

			return variables;
		}

		/// <summary>
		/// Gets the XML variables.
		/// </summary>
		/// <param name="xmlVariable">The XML variable.</param>
		/// <returns></returns>
		public static VariableCollection GetXmlVariables(string xmlVariable)
		{
			var variables = new VariableCollection();
			var doc = new XmlDocument();
			doc.LoadXml(xmlVariable);

			// Only Var elements directly under the root are read. Elements with no attributes are
			// skipped, but one that has attributes and lacks Name or Value throws.
			var xmlVariables = doc.DocumentElement.SelectNodes("Var");
			if (xmlVariables != null)
			{
				foreach (XmlNode node in xmlVariables)
				{
					if (node.Attributes == null || node.Attributes.Count <= 0)
					{
						continue;
					}

					var name = node.Attributes["Name"].Value;
					Log.Write (string.Format ("Found: {0}", name));
					variables.Add(
						new Variable(
							name,
							node.Attributes["Value"].Value,
							VariableType.InstallerVariable));
				}
			}

			return variables;
		}

		/// <summary>
		/// Populates the variable store from connection.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		public static void PopulateVariableStoreFromConnection(string connectionString)
		{
			SourceCode.Install.VariableStore.Store.Update(GetAllVariablesFromDatabase(connectionString));
		}

		/// <summary>
		/// Populates the variable store from machine.
		/// </summary>
		public static void PopulateVariableStoreFromMachine()
		{
			PopulateVariableStoreFromConnection(DefaultFolderPaths.GetHostServerConnectionString());
		}

		/// <summary>
		/// Returns a SQL string with apostrophes correctly replaced
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static string StandardizeSQLValue(string value)
		{
			// Doubles apostrophes so the value fits inside a single-quoted SQL literal, e.g.
			// O'Brien becomes O''Brien. Throws on null, which is why callers pass value ??
			// string.Empty.
			return value.Replace("'", "''");
		}

		/// <summary>
		/// Updates the hostserver db.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="value">The value.</param>
		/// <param name="connectionString">The connection string.</param>
		public static void UpdateHostserverDb(string token, string value, string connectionString)
		{
			if (string.IsNullOrEmpty(token))
			{
				Log.Write("Cannot insert a variable with no name.  Skipping.");
				return;
			}

			// "[HOSTNAME]" passes this check; "HOSTNAME" or "[HOSTNAME" is skipped without
			// writing.
			if (!token.StartsWith("[") || !token.EndsWith("]"))
			{
				Log.Write(string.Format("Variables must start and end with square brackets, skipping token: {0}", token));
				return;
			}

			if (VariableHelper.EncryptedVariables.Contains(token))
			{
				// Read from the same database. Any value other than "true", in any case, including
				// empty when the row is missing, falls through to the clear-text path.
				var useSqlEncryption = GetVariableFromDb("[USESQLENCRYPTION]", connectionString);
				if (useSqlEncryption.Equals("true", StringComparison.InvariantCultureIgnoreCase))
				{
					Log.Write("Do SCSSO key encryption");
					DBQuery.RunQuery(
						string.Format(
							DBSnippets.UpdateOrCreateEncryptedInstallVariable,
							StandardizeSQLValue(token),
							StandardizeSQLValue(value ?? string.Empty)),
						connectionString);
					return;
				}
				else
				{
					Log.Write("SQL encryption disabled, saving variable as clear text");
				}
			}

			// Tokens containing "PASS" (case-sensitive) are written in clear text only for
			// [K2_SIGNING_PASSWORD]. So an encrypted token containing PASS is not written at all
			// while SQL encryption is off.
			if (!token.Contains("PASS") || token.Equals("[K2_SIGNING_PASSWORD]"))
			{
				Log.Write("Update host server db: {0}", token);
				if (VariableHelper.VariableOnXmlList(token))
				{
					// After this call, token is the machine variable and value is the whole
					// updated XML block, so the upsert below replaces the machine row.
					token = BuildXmlVariable(token, ref value, connectionString);
				}

				DBQuery.RunQuery(
							string.Format(
								DBSnippets.UpdateOrCreateInstallVariable,
								StandardizeSQLValue(token),
								StandardizeSQLValue(value ?? string.Empty)),
							connectionString);

			}
		}

		/// <summary>
		/// Builds the XML variable.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="value">The value.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <returns></returns>
		private static string BuildXmlVariable(string token, ref string value, string connectionString)
		{
			var machineVariable = GetVariableFromDb(VariableHelper.MachineVariable, connectionString);
			// GetVariableFromDb turns a failed query into an empty string, so an empty result
			// alone cannot tell a missing block from a failed read.
			if (string.IsNullOrEmpty(machineVariable))
			{
				// An empty read is confirmed against the stored row; a failing query throws here
				// instead of letting the stored block be replaced.
				machineVariable = DBQuery.RunQuery("SELECT [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = @token", connectionString, 5, true, System.Data.CommandType.Text, new SqlParameter("@token", VariableHelper.MachineVariable)).FirstResult;
			}

			if (string.IsNullOrEmpty(machineVariable))
			{
				// With no stored block, a root named Var is used. Setting [A] to 1 then yields
				// <Var><Var Name="[A]" Value="1" /></Var>, which GetXmlVariables reads back as one
				// child.
				machineVariable = "<Var />";
			}

			var doc = new XmlDocument();
			doc.LoadXml(machineVariable);

			var node = doc.SelectSingleNode(string.Format("//Var[@Name='{0}']", token));
			// A new element is created only when none matches. An existing one keeps its place and
			// just gets a new Value.
			if (node == null)
			{
				node = doc.CreateElement("Var");
				node.Attributes.Append(doc.CreateAttribute("Name"));
				node.Attributes.Append(doc.CreateAttribute("Value"));
				node.Attributes["Name"].Value = token;
				doc.DocumentElement.AppendChild(node);
			}

			node.Attributes["Value"].Value = value;
			token = VariableHelper.MachineVariable;
			value = doc.InnerXml;
			return token;
		}

		/// <summary>
		/// Gets the current db version.
		/// </summary>
		/// <value>The current db version.</value>
		[CommonAttribute.AvailableAsVariable]
		public static string CurrentDbVersion
		{
			get
			{
				// The store's connection string takes precedence over the machine default.
				var connectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
				if (string.IsNullOrEmpty(connectionString))
				{
					connectionString = DefaultFolderPaths.GetHostServerConnectionString();
				}

				return GetK2Setting("VERSION", connectionString);
			}
		}

		/// <summary>
		/// Gets the K2 setting.
		/// </summary>
		/// <param name="settingName">Name of the setting.</param>
		/// <param name="connection">The connection.</param>
		/// <returns>The requested setting value.</returns>
		[CommonAttribute.AvailableAsVariable]
		public static string GetK2Setting(string settingName, string connection)
		{
			// Returns null when no setting with that name exists.
			return DBQuery.RunQuery(string.Format("SELECT Value FROM [HostServer].[HostServerSetting] where [Name]='{0}'", StandardizeSQLValue(settingName ?? string.Empty)), connection).FirstResult;
		}
	}
}
