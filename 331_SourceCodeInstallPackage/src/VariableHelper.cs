using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using static SourceCode.Install.Logging.CommonAttribute;

/// <summary>
/// This class contains helper methods for working with variables within DorveRen
/// </summary>
namespace SourceCode.Install.Package
{
    public static class VariableHelper
    {
        #region Variables
        /// <summary>
        /// Decrypts only when the row is flagged encrypted and "[USESQLENCRYPTION]" is exactly
        /// 'True'. ISNULL falls back to the raw value when DecryptByKey returns NULL. {0} must
        /// already be SQL-escaped.
        /// </summary>
        internal const string GetVarFromDB =
            @"DECLARE @VariableValue NVARCHAR(MAX), @Encrypted BIT; SELECT @VariableValue = [VariableValue], @Encrypted=[Encrypted] FROM [HostServer].[Configuration] WHERE [VariableToken] = '{0}'; IF @Encrypted = 1 AND (SELECT [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '[USESQLENCRYPTION]') = 'True' BEGIN OPEN SYMMETRIC KEY [SCSSOKey] DECRYPTION BY CERTIFICATE [SCHostServerCert]; SELECT ISNULL(CONVERT(NVARCHAR(MAX), DecryptByKey(@VariableValue)), @VariableValue) AS 'VariableValue'; CLOSE SYMMETRIC KEY [SCSSOKey]; END ELSE BEGIN SELECT @VariableValue AS 'VariableValue'; END";

        /// <summary>
        /// Update or Create a new encrypted variable in the host server SQL DB
        /// </summary>
        internal const string UpdateOrCreateEncryptedInstallVariable =
                                    @"OPEN SYMMETRIC KEY [SCSSOKey] DECRYPTION BY CERTIFICATE [SCHostServerCert]; IF EXISTS(SELECT 1 from [HostServer].[Configuration] where [VariableToken]='{0}') BEGIN UPDATE [HostServer].[Configuration] SET [Encrypted] = 1, [VariableValue] = EncryptByKey(Key_GUID(N'SCSSOKey'), N'{1}') WHERE [VariableToken] = '{0}' END ELSE BEGIN INSERT INTO [HostServer].[Configuration] ([VariableToken], [VariableValue], [Encrypted]) VALUES ('{0}',EncryptByKey(Key_GUID(N'SCSSOKey'), N'{1}'), 1) END CLOSE SYMMETRIC KEY SCSSOKey;";

        /// <summary>
        /// Update or Create a new variable in the host server SQL DB
        /// </summary>
        internal const string UpdateOrCreateInstallVariable =
                              @"IF EXISTS(SELECT 1 from [HostServer].[Configuration] where [VariableToken]='{0}') BEGIN UPDATE [HostServer].[Configuration] SET [VariableValue] =  N'{1}', [Encrypted] = 0 WHERE [VariableToken] = '{0}' END ELSE BEGIN INSERT INTO [HostServer].[Configuration]([VariableToken],[VariableValue], [Encrypted])VALUES ('{0}',N'{1}', 0) END ";

        internal const string GetServerName = @"SELECT [HostName] FROM [HostServer].[Server] WHERE [HostName]='{0}'";

        /// <summary>
        /// List of XmlVariables that need to be stored in the Configurations.VariableValue XML node for the server, rather than individually in other records.
        /// </summary>
        public static readonly List<string> XmlVariables = new List<string>
        {
            "[FORMS_LICENSEDATA]",
            "[FORMS_LICENSETEXT]",
            "[FORMS_EXPIRES]",
            "[FORMS_LICENSEKEY]",
            "[FORMS_LICENSETYPE]",
            "[FORMS_WFENAME]",
            "[FORMS_EXPIREDATE]",
            "[FORMS_MACHINEKEY]",
            "[FORMS_LICENSEDPRODUCT]",
            "[RUNTIMESID]",
            "[PREVK2SITENAME]",
            "[RUNTIME_PROCESSORS]",
            "[SFSID]",
            "[FORMS_PROCESSORS]",
            "[FORMS_USERS]",
            "[DESIGNER_LEGACY_AUTH]",
            "[RUNTIME_LEGACY_AUTH]",
            "[TRUSTFOUND_RUNTIME]",
            "[DE_FIELDNAME]",
            "[DE_FIELDNAME_SSL]",
            "[TRUSTFOUND_DESIGNER]",
            "[SP_CERT_THUMBPRINT_DE]",
            "[SP_GENERATE_CERT_PASS_DE]",
            "[PRIMARY_WORKSPACE]",
            "[PRIMARY_WORKSPACE_HOST]",
            "[PRIMARY_WORKSPACE_SCHEME]",
            "[K2SITENAME]",
            "[K2SITEURL]",
            "[K2SITEURL_SSL]",
            "[WORKSUSER]",
            "[K2APPPOOL_NET4]",
            "[K2APPPOOL]",
            "[K2SITEID]",
            "[K2SITEPORT]",
            "[OLD_K2SITEURL]",
            "[OLD_K2SITEURL_SSL]",
            "[RT_FIELDNAME]",
            "[RT_FIELDNAME_SSL]",
            "[USERSNAME]",
            "[SINGLE_SITE_CONFIGURED]",
            "[JSSP_USER_NAME]",
            "[JSSP_USER]"
        };
        #endregion Variables

        #region Properties

        [AvailableAsVariable]
        public static string CurrentDbVersion
        {
            get
            {
                // A stored connection string takes priority; the machine default is used only when
                // the store gives null or empty.
                string connString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");

                if (string.IsNullOrEmpty(connString))
                {
                    connString = DefaultFolderPaths.GetHostServerConnectionString();
                }

                return GetK2Setting("VERSION", connString);
            }
        }

        [AvailableAsVariable]
        public static bool IsAppitInstallType
        {
            // Throws if "[INSTALLTYPE]" resolves to null.
            get { return Store.GetVariable("[INSTALLTYPE]").Equals("APPIT", StringComparison.OrdinalIgnoreCase); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Method returns all the available variables from the variable store and smart variable store
        /// </summary>
        /// <returns>List of available variables</returns>
        public static List<string> AllAvailableVariables()
        {
            List<string> values = Store.Variables.Select(v => v.Name).ToList();

            values.AddRange(SmartVariables.AccessiblePropertyVars.Keys.Select(v => string.Format("[{0}]", v)));

            foreach (KeyValuePair<string, MethodInfo> method in SmartVariables.AccessibleMethodVars)
            {
                string display = string.Format("[{0}(", method.Key);

                foreach (ParameterInfo param in method.Value.GetParameters())
                {
                    display += string.Format("{0} {1};;", param.ParameterType.Name, param.Name);
                }

                // Each parameter adds ";;". Trimming removes the trailing separators, so
                // "[F(String a;;String b)]" lists parameters split by ";;".
                display = display.Trim().Trim(';').Trim(';') + ")]";

                values.Add(display);
            }

            return values;
        }

        public static Nullable<bool> CheckSimpleCondition(string condition)
        {
            // Returns null for any text other than true or false, so the caller can evaluate the
            // condition in full. Throws when condition is null.
            if (condition.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Write("Simple input, condition section valid");
                return true;
            }

            if (condition.Equals("false", StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Write("Simple input, condition section not valid");
                return false;
            }

            return null;
        }

        [AvailableAsVariable]
        public static string Combine(string token1, string token2)
        {
            return token1 + token2;
        }

        [AvailableAsVariable]
        public static bool Contains(string input, string value)
        {
            return input.Contains(value);
        }

        public static void DeleteVariableFromDb(string token, string hostServerConnectionString)
        {
            DBQuery.RunQuery(
                $"IF EXISTS (SELECT 1 FROM [HostServer].[Configuration] WHERE VariableToken = '{EscapeSqlValue(token)}') " +
                $"DELETE FROM[HostServer].[Configuration] WHERE VariableToken = '{EscapeSqlValue(token)}'", hostServerConnectionString);
        }

        public static string EnsureVariableName(string name)
        {
            if (!name.StartsWith("["))
            {
                name = string.Format("[{0}", name);
            }

            if (!name.EndsWith("]"))
            {
                name = string.Format("{0}]", name);
            }

            return name;
        }

        [AvailableAsVariable]
        public static bool Equals(string token1, string token2)
        {
            return string.Equals(token1, token2);
        }

        [AvailableAsVariable]
        public static string FullyQualifiedUser(string label, string user)
        {
            return string.Format("{0}:{1}", label, user);
        }

        /// <summary>
        /// Method reads all variables from the host server database into a VariableCollection
        /// </summary>
        /// <param name="connectionString">Connection String for HostServer database</param>
        /// <returns>VariableCollection</returns>
        public static VariableCollection GetAllVariablesFromDatabase(string connectionString)
        {
            VariableCollection vars = new VariableCollection();
            Log.WriteIndent("Start");
            // Get all rows that represent the variables

            List<DBQueryResultRow> queryResult = DBQuery.RunQuery("SELECT [VariableToken], [VariableValue], [Encrypted] FROM [HostServer].[Configuration]", connectionString);

            // Find machine variable first and parse XML from it
            DBQueryResultRow machine = queryResult.Find(m => m.FirstValue.Equals(VariableStore.VariableHelper.MachineVariable, StringComparison.InvariantCultureIgnoreCase));
            if (machine != null)
            {
                Log.Write(string.Format("Found machine variable {0}. Parsing XML", machine.FirstValue));
                vars.AddRange(VariableHelper.GetXmlVariables(machine["VariableValue"]));
            }

            // Process the remaining variables.
            foreach (DBQueryResultRow resultRow in queryResult)
            {
                string token = resultRow.FirstValue;

                // Skip machine for cleanliness
                if (token.Equals(VariableStore.VariableHelper.MachineVariable, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // Skip temporary variables, because they would indicate a state, rather than real variables.
                if (TemporaryVariableConstants.IsTemporary(token))
                {
                    Log.Write(string.Format("Skip temp variable: {0}", token));
                    continue;
                }

                // Build variables for rest.
                Log.Write(string.Format("Processing variable: {0}", token));
                // Each row is read again through GetVariableFromDb so that XML lookup and
                // decryption apply. That costs one or more queries per row.
                Variable var = new Variable(token, GetVariableFromDb(token, connectionString));

                // A first occurrence is added. A token already present, whether from the XML or
                // from a repeated row, is replaced only when its row is encrypted.
                if (!vars.ContainsKey(token))
                {
                    // Variables in the DB that are not yet part of the collection are added with their value from the DB.
                    vars.Add(var);
                    continue;
                }

                // Encrypted values replace the value parsed from the machine XML.
                bool isEncrypted = bool.Parse(resultRow["Encrypted"]);
                if (isEncrypted)
                {
                    Log.Write(string.Format("Replacing {0} variable xml value with encrypted value", token));
                    string encryptedValue = DBQuery.RunQuery(string.Format(GetVarFromDB, EscapeSqlValue(token)), connectionString).FirstResult ?? string.Empty;
                    RedactionHelper.CheckVariableForRedaction(token, encryptedValue);
                    vars[token] = new Variable(token, encryptedValue);
                    continue;
                }

                // Default: Ignore multiple of the same variable (typically from old XML)
                Log.Write(string.Format("Ignoring possible obsolete variable: {0}", token));
            }

            Log.WriteUnindent(string.Format("End. Found: {0} variables", vars.Count));
            return vars;
        }

        /// <summary>
        /// Method returns a list of the components from the old input file
        /// </summary>
        /// <param name="file">full file path of old input file</param>
        /// <returns>List of components as strings</returns>
        public static List<string> GetComponentsFromOldInputFile(string file)
        {
            List<string> components = new List<string>();
            XmlDocument inputFile = new XmlDocument();
            inputFile.Load(file);

            // Throws if the document has no COMPONENTS element. The cast to XmlElement also throws
            // on comment or text child nodes.
            foreach (XmlElement node in inputFile.DocumentElement.SelectSingleNode("COMPONENTS").ChildNodes)
            {
                components.Add(node.Name);
            }

            return components;
        }

        [AvailableAsVariable]
        public static string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Method returns a newly-generated Guid value
        /// </summary>
        /// <returns>A Guid value converted to a string</returns>
        /// <remarks>
        /// We add the Guid value to the RedactionStore list so that 
        /// the value will not show in the log.
        /// </remarks>
        [AvailableAsVariable]
        public static string GetRedactedGuid()
        {
            string newGuid = Guid.NewGuid().ToString();
            RedactionStore.AddRedaction(newGuid, "*Redacted*");
            return newGuid;
        }

        [AvailableAsVariable]
        public static string GetK2Setting(string settingName, string connection)
        {
            return DBQuery.RunQuery(string.Format("SELECT Value FROM [HostServer].[HostServerSetting] where [Name]='{0}'", EscapeSqlValue(settingName)), connection).FirstResult;
        }

        public static bool SetK2Setting(string settingName, string value, string connection)
        {
            Log.WriteIndent(string.Format("Start setting '{0}' to '{1}'.", settingName, value));

            DBQuery.RunQuery(
                string.Format("IF EXISTS(SELECT * from [HostServer].[HostServerSetting] WHERE [Name]='{0}') " +
                " BEGIN  UPDATE [HostServer].[HostServerSetting] SET [Value] = N'{1}'  WHERE [Name] = '{0}' " +
                " END " +
                " ELSE  BEGIN  INSERT INTO [HostServer].[HostServerSetting] ([Name],[Value]) VALUES('{0}', N'{1}') " +
                " END ", EscapeSqlValue(settingName), EscapeSqlValue(value)), connection);

            // Success comes from the error state of the upsert query that just ran.
            bool success = String.IsNullOrEmpty(DBQuery.LastException);
            Log.WriteUnindent("Done. Success: '" + success + "'");

            return success;
        }

        public static string GetVariableFromDb(string variableToken)
        {
            return GetVariableFromDb(variableToken, DefaultFolderPaths.GetHostServerConnectionString());
        }

        [AvailableAsVariable("GetVarFromDb")]
        public static string GetVariableFromDb(string variableToken, string connectionString)
        {
            string retValue = string.Empty;
            try
            {
                // A token without brackets is treated as a value that was already resolved and is
                // returned unchanged. It skips redaction checks and logging.
                if (!(variableToken.StartsWith("[") && variableToken.EndsWith("]")))
                {
                    Log.Write(string.Format("Token name {0} not in form [*]. Assuming token was replaced before call, returning as value.", variableToken));
                    return variableToken;
                }

                // XML-listed variables are read from the machine XML first. The check against the
                // machine token stops the recursive call below from looping forever.
                if (variableToken != VariableStore.VariableHelper.MachineVariable &&
                    VariableOnXmlList(variableToken))
                {
                    string machineXml = GetVariableFromDb(VariableStore.VariableHelper.MachineVariable, connectionString);
                    if (!string.IsNullOrEmpty(machineXml))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(machineXml);

                        XmlNode varNode = doc.SelectSingleNode($"//Var[@Name='{variableToken}']");
                        if (varNode != null)
                        {
                            retValue = varNode.Attributes["Value"].Value;
                        }
                    }
                    else
                    {
                        Log.WriteDebug("No xml block exists for machine yet, will try to get it from regular block.");
                    }
                }

                // An empty or missing XML entry falls back to the plain row. A value stored as
                // empty inside the XML therefore cannot hide an older row.
                if (string.IsNullOrEmpty(retValue))
                {
                    retValue = DBQuery.RunQuery(string.Format(GetVarFromDB, EscapeSqlValue(variableToken)), connectionString).FirstResult ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Could not get variable: {0} due to exception: {1}, returning empty value", variableToken, ex));
            }

            // Redaction has to be registered before the value is logged on the next line.
            RedactionHelper.CheckVariableForRedaction(variableToken, retValue);
            Log.Write(string.Format("Return: {0} = {1}", variableToken, retValue));

            return retValue;
        }

        /// <summary>
        /// Method returns HOST SERVER CONNECTION STRING from an input file
        /// </summary>
        /// <param name="filename">The full path of the old input file</param>
        /// <returns>[HOSTSERVERCONNECTIONSTRING] value from the old input file, empty string otherwise</returns>
        public static string GetHostServerConnectionStringFromOldInputFile(string filename)
        {
            string output = string.Empty;
            Log.WriteIndent(string.Format("Get [HOSTSERVERCONNECTIONSRING] from '{0}'.", filename));

            try
            {
                output = System.Xml.Linq.XDocument.Load(filename).Root
                      .Element("VARIABLES")
                      .Elements("add")
                      .Where(add => add.Attribute("key").Value == "[HOSTSERVERCONNECTIONSTRING]")
                      .Select(add => string.IsNullOrEmpty((string)add.Attribute("value")) ? add.Value : (string)add.Attribute("value"))
                      .FirstOrDefault() ??
                      string.Empty;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Could not get [HOSTSERVERCONNECTIONSTRING]. Exception: {0}", ex.Message));
            }

            Log.WriteUnindent(string.Format("Returned: {0}", output));
            return output;
        }

        /// <summary>
        /// Method converts passed in xml filename into a VariableCollection
        /// </summary>
        /// <param name="file">Old input file</param>
        /// <returns>VariableCollection</returns>
        public static VariableCollection GetVariablesFromOldInputFile(string file)
        {
            XmlDocument inputFile = new XmlDocument();
            inputFile.Load(file);

            VariableCollection variables = new VariableCollection();

            foreach (XmlElement node in inputFile.DocumentElement.SelectNodes("VARIABLES/add"))
            {
                string name = node.GetAttribute("key");
                string value;
                // "[XML_" variables keep their raw inner text. The others prefer the value
                // attribute, and fall back to element content with &quot; turned back into a
                // double quote.
                if (name.StartsWith("[XML_"))
                {
                    value = node.InnerText;
                }
                else
                {
                    try
                    {
                        // GetAttribute returns an empty string, not null, when the attribute is
                        // missing; that triggers the fallback below.
                        value = node.GetAttribute("value");
                    }
                    catch
                    {
                        value = string.Empty;
                    }

                    if (string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            value = !string.IsNullOrEmpty(node.InnerText) ? node.InnerText.Replace("&quot;", @"""") : node.InnerXml.Replace("&quot;", @"""");
                        }
                        catch
                        {
                            value = string.Empty;
                        }
                    }
                }

                variables.Add(new Variable(name, value));
            }

            return variables;
        }

        public static VariableCollection GetMachineVariableCollection(string machineVariableToken, string connectionString)
        {
            Log.WriteIndent("Start");
            VariableCollection vars = new VariableCollection();
            // Get all rows that represent the variables
            List<DBQueryResultRow> queryResult = DBQuery.RunQuery(
                "SELECT [VariableToken], [VariableValue], [Encrypted] FROM [HostServer].[Configuration]", connectionString);

            // Unlike GetAllVariablesFromDatabase, this reads the raw row value. An encrypted
            // machine row would not be decrypted before XML parsing.
            DBQueryResultRow machine = queryResult.Find(m => m.FirstValue.Equals(machineVariableToken, StringComparison.InvariantCultureIgnoreCase));
            if (machine != null)
            {
                Log.Write(string.Format("Found machine variable {0}. Parsing XML", machine.FirstValue));
                vars = VariableHelper.GetXmlVariables(machine["VariableValue"]);
            }

            return vars;
        }

        public static VariableCollection GetXmlVariables(string xmlVariable)
        {
            VariableCollection vars = new VariableCollection();

            XmlDocument xmlVar = new XmlDocument();
            xmlVar.LoadXml(xmlVariable);

            foreach (XmlNode subVar in xmlVar.DocumentElement.SelectNodes("Var"))
            {
                // Var elements without attributes are skipped. One with attributes but no Name or
                // Value throws a NullReferenceException.
                if (subVar.Attributes.Count > 0)
                {
                    string token = subVar.Attributes["Name"].Value;

                    Log.WriteDebug(string.Format("Found: {0}", token));
                    vars.Add(new Variable(token, subVar.Attributes["Value"].Value));
                }
            }

            return vars;
        }

        [AvailableAsVariable]
        public static bool Is32Bit()
        {
            return !Environment.Is64BitOperatingSystem;
        }

        [AvailableAsVariable]
        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        [AvailableAsVariable]
        public static bool IsSilentInstall()
        {
            return IsSilentInstall(Environment.GetCommandLineArgs().ToList());
        }

        public static bool IsSilentInstall(List<string> commandLineArgs)
        {
            bool isSilentInstall = false;
            foreach (string s in commandLineArgs)
            {
                Log.Write(string.Format("CommandLineArgs {0}", commandLineArgs.Count));
                Log.Write(string.Format("CommandLineArgs {0}", s));
                // Command line args will always include the executable name plus another argument
                if (commandLineArgs.Count > 1 && s.IndexOf("/UPDATE", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Log.Write("CommandLineArgs UPDATE");
                    isSilentInstall = true;
                    break;
                }
                else if (s.IndexOf("/OUTPUT", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    s.IndexOf("/INSTALL", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    isSilentInstall = true;
                    break;
                }
            }

            return isSilentInstall;
        }

        [AvailableAsVariable]
        public static bool Not(string input)
        {
            // Convert.ToBoolean returns false for null, so a null input gives true. Any text other
            // than true or false throws.
            return !Convert.ToBoolean(input);
        }

        public static void PopulateVariableStoreFromConnection(string connectionString)
        {
            Store.Update(GetAllVariablesFromDatabase(connectionString));
        }

        public static void PopulateVariableStoreFromMachine()
        {
            PopulateVariableStoreFromConnection(DefaultFolderPaths.GetHostServerConnectionString());
        }

        [AvailableAsVariable]
        public static string Replace(string input, string valueToReplace, string replacementValue)
        {
            return input.Replace(valueToReplace, replacementValue);
        }

        /// <summary>
        /// Update an existing variable to the K2 host server db.
        /// Uses encrypted upload for encrypted Variables.
        /// </summary>
        /// <param name="token">Variable Key</param>
        /// <param name="value">Variable Value</param>
        /// <param name="connectionString">Connection String for HostServer database.</param>
        /// <returns></returns>
        public static bool UpdateVariableInHostServerDb(string token, string value, string connectionString)
        {
            // Temporary variables can never be inserted.
            if (TemporaryVariableConstants.IsTemporary(token))
            {
                Log.Write("Cannot insert a Temp variable.  Skipping.");
                return false;
            }

            // If the variable is blank, we can't add it to the DB.
            if (string.IsNullOrEmpty(token))
            {
                Log.Write("Cannot insert a variable with no name.  Skipping.");
                return false;
            }

            // This rejects a token only when it lacks both brackets. "[ABC" or "ABC]" still gets
            // through.
            if (!token.StartsWith("[") && !token.EndsWith("]"))
            {
                Log.Write(string.Format("Variables must start and end with square brackets, skipping token: {0}", token));
                return false;
            }

            // We don't want to update any variables with PASS in the name as F5/Honolulu does not want plain text values.
            // Need exceptions for install variables that don't use PASS as the auth method relies on the value in K2_SIGNING_PASSWORD
            // The exception is also needed for [EXCHANGEPASS] to be able to log into an ADUM group with Exchange enabled 
            if (!token.Contains("PASS") ||
                token.Equals("[K2_SIGNING_PASSWORD]") ||
                token.Equals("[EXCHANGEPASS]"))
            {
                Log.Write(string.Format("Updating host server db token: {0}.", token));

                // Encryption applies only when the variable is flagged as encrypted, the database
                // reports "[USESQLENCRYPTION]" as "true" and the token is not a server host name.
                // Otherwise the value is written in plain text, either inside the machine XML or
                // as its own row.
                if (RedactionHelper.IsEncryptedVariable(token) &&
                    VariableHelper.GetVariableFromDb("[USESQLENCRYPTION]", connectionString).Equals("true", StringComparison.InvariantCultureIgnoreCase) &&
                    !IsTokenEqualToAnyServerName(token, connectionString))
                {
                    Log.Write(string.Format("Do SCSSO key encryption for: {0}", token));
                    DBQuery.RunQuery(string.Format(UpdateOrCreateEncryptedInstallVariable, EscapeSqlValue(token), EscapeSqlValue(value)), connectionString);
                }
                else
                {
                    // XML-listed variables are never written as their own row. The value is merged
                    // into the machine variable's XML, and that whole XML block is then saved
                    // under the machine token.
                    if (VariableOnXmlList(token))
                    {
                        value = BuildXmlVariable(token, value, connectionString);
                        token = VariableStore.VariableHelper.MachineVariable;
                    }

                    DBQuery.RunQuery(string.Format(UpdateOrCreateInstallVariable, EscapeSqlValue(token), EscapeSqlValue(value)), connectionString);
                }
            }

            // Success is read from DBQuery.LastException, so it reflects whichever query ran last,
            // and that includes the lookups done above.
            return String.IsNullOrEmpty(DBQuery.LastException);
        }

        /// <summary>
        /// Update an existing variable to the K2 host server db
        /// </summary>
        /// <param name="machineVariableName">Variable Key name</param>
        /// <param name="machineVariableCollection">VariableCollection to encode to XML</param>
        /// <param name="connectionString">Connection String for HostServer database</param>
        /// <returns></returns>
        public static bool UpdateMachineVariableInHostServerDb(string machineVariableName, VariableCollection machineVariableCollection, string connectionString)
        {
            // Temporary variables can never be inserted.
            if (TemporaryVariableConstants.IsTemporary(machineVariableName))
            {
                Log.Write("Cannot insert a Temp variable.  Skipping.");
                return false;
            }

            // If the variable name is blank, we can't add it to the DB.
            if (string.IsNullOrEmpty(machineVariableName))
            {
                Log.Write("Cannot insert a variable with no name.  Skipping.");
                return false;
            }

            // Same check as in UpdateVariableInHostServerDb: only a name missing both brackets is
            // rejected.
            if (!machineVariableName.StartsWith("[") && !machineVariableName.EndsWith("]"))
            {
                Log.Write(string.Format("Variables must start and end with square brackets, skipping token: {0}", machineVariableName));
                return false;
            }

            // Builds the XML from an empty string, so the stored block holds only the variables in
            // this collection and none already in the database. Each pass adds a Var element, or
            // overwrites one that has the same Name.
            string machineVarValue = string.Empty;
            foreach (var machineVar in machineVariableCollection)
            {
                machineVarValue = VariableHelper.BuildXmlVariable(machineVarValue, machineVar.Name, machineVar.Value, connectionString);
            }

            // The machine token is normally not on XmlVariables, so the whole XML is stored as one
            // row. It is encrypted only if the machine token itself is flagged as an encrypted
            // variable.
            return VariableHelper.UpdateVariableInHostServerDb(machineVariableName, machineVarValue, connectionString);
        }

        public static bool VariableOnXmlList(string sToken)
        {
            return XmlVariables.Contains(sToken);
        }

        /// <summary>
        /// Method to convert wildcard pattern to regex.
        /// </summary>
        public static string WildcardToRegex(string pattern)
        {
            // "*" becomes ".*" and "?" becomes "."; no anchors are added, so "a*" also matches
            // inside "xab".
            return Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".");
        }

        /// <summary>
        /// Method adds to the machine variable.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="value"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        /// <remarks>Only used on a handful of messily handled XMLVariable cases. </remarks>
        private static string BuildXmlVariable(string token, string value, string connectionString)
        {
            return BuildXmlVariable(
                GetVariableFromDb(VariableStore.VariableHelper.MachineVariable, connectionString),
                token,
                value,
                connectionString);
        }

        /// <summary>
        /// Method to build XML variables
        /// </summary>
        /// <param name="existingXml">The existing XML file</param>
        /// <param name="token">The variable name being added to the XML file</param>
        /// <param name="value">The value of the variable being added to the XML file</param>
        /// <param name="connectionString">The host server connection string</param>
        /// <returns>XML file with our variables read out</returns>
        public static string BuildXmlVariable(string existingXml, string token, string value, string connectionString)
        {
            // With no existing XML, an empty <Var /> root is created. New variables are then added
            // as <Var Name=".." Value=".."/> children under that root.
            if (string.IsNullOrEmpty(existingXml))
            {
                existingXml = "<Var />";
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(existingXml);

            // The token goes into the XPath without escaping. A token with an apostrophe makes
            // SelectSingleNode throw.
            XmlNode varNode = xml.SelectSingleNode("//Var[@Name='" + token + "']");

            if (varNode == null)
            {
                varNode = xml.CreateElement("Var");
                varNode.Attributes.Append(xml.CreateAttribute("Name"));
                varNode.Attributes.Append(xml.CreateAttribute("Value"));
                varNode.Attributes["Name"].Value = token;
                xml.DocumentElement.AppendChild(varNode);
            }

            // Will always have a value
            varNode.Attributes["Value"].Value = value;

            // InnerXml is the serialized XML of the whole document; the caller stores it as the
            // machine variable's value.
            return xml.InnerXml;
        }

        /// <summary>
        /// Method returns requested value from a JSON file
        /// </summary>
        /// <param name="jPath">Path to the property whose value we need (this is case sensitive)</param>
        /// <param name="filename">The full path of the JSON file</param>
        /// <returns>Value of requested property if it exists, empty string otherwise</returns>
        [AvailableAsVariable]
        public static string GetValueFromJsonFile(string jPath, string filename)
        {
            Log.Write($"Start getting '{jPath}' value from '{filename}'.");
            string value = string.Empty;

            try
            {
                if (!File.Exists(filename))
                {
                    Log.Write($"{filename} does not exist, cannot get a value.");
                    return string.Empty;
                }

                JObject configuration = JObject.Parse(File.ReadAllText(filename));

                if (configuration == null)
                {
                    Log.Write("No json to read.");
                    return string.Empty;
                }

                // With errorWhenNoMatch set to true, a missing path throws and is caught below,
                // which gives an empty result.
                value = configuration.SelectToken(jPath, true).Value<string>();
            }
            catch (JsonReaderException ex)
            {
                Log.Write($"Could not read the json file. Exception: {ex.Message}");
            }
            catch (Exception ex)
            {
                Log.Write($"Could not get the value from the json file. Exception: {ex.Message}");
            }

            Log.Write($"Done: {value}");
            return value;
        }

        /// <summary>
        /// Does token name match a servername in [HostServer].[Server].[HostName]
        /// </summary>
        /// <param name="token"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static bool IsTokenEqualToAnyServerName(string token, string connectionString)
        {
            Log.WriteIndent($"Checking if variable {token} is found in [HostServer].[Server].");
            bool isValidServerName = false;
            try
            {
                // Strips the leading '[' and, because the length argument is IndexOf(']') - 1,
                // stops right before the closing bracket when '[' is the first character;
                // "[SRV01]" gives "SRV01". A token with no ']' makes the length negative, which
                // throws and ends up as false.
                var sToken = token.Substring(token.IndexOf('[') + 1, token.IndexOf(']') - 1);
                isValidServerName = DBQuery.RunQuery(string.Format(GetServerName, EscapeSqlValue(sToken)), connectionString).Any();

                if (isValidServerName)
                {
                    Log.Write(string.Format("Variable {0} does match a host servername.", token));
                }
                else
                {
                    Log.Write(string.Format("Variable {0} does not match a host servername.", token));
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception was thrown while looking for servername: " + e.Message);
                return false;
            }

            return isValidServerName;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL string literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles single quotes for use inside '...' literals; null passes through as null.
            return value?.Replace("'", "''");
        }

        #endregion Methods
    }
}
