/*
 * Reads configuration variables from a host server database's [HostServer].[Configuration] table
 * and upgrades that database with them. ExecuteFromDirectory and ExecuteFromConnection both call
 * GetVarsFromDB and then Execute; ExecuteFromConnection first replaces the host server tokens with
 * those of the given connection. Execute keeps only the Azure structure of Product.config. It sets
 * the connection tokens, optionally deploys a DAC package between a pre-deploy and a post-deploy
 * script, and runs ConfigureDBs. It can write the variables back, and it recreates a SQL function
 * that reports whether SQL-level encryption is on. DeployDac and svc_Message share the static
 * DacpacDeployHasError flag, which is reset at the start of each deployment and set by any error
 * message.
 */
using SourceCode.Configuration.Authoring;
using SourceCode.Database.Configuration;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.ProductConfig;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.Install.Windows;
using Microsoft.SqlServer.Dac;
using SourceCode.Install.Common.Installers;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace SourceCode.Install.DatabaseUpgrade
{
    /// <summary>
    /// Updates the database
    /// </summary>
    public static class DatabaseUpgrade
    {
        public static void ExecuteFromDirectory(string installDir)
        {
            // The connection string is looked up from the "setup" subfolder of the given install
            // directory.
            string connectionString = DefaultFolderPaths.GetInstalledConnectionStr(installDir + @"\setup");
            Execute(GetVarsFromDB(connectionString));
        }

        public static void ExecuteFromConnection(string connectionString)
        {
            // The three host server keys are then read with the indexer, so a table without any of
            // these tokens throws KeyNotFoundException here.
            Dictionary<string, string> values = GetVarsFromDB(connectionString);
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);

            SC_Trace.Write("Old [HOSTSERVERCONNECTIONSTRING]: {0}", RemovePassword(values["[HOSTSERVERCONNECTIONSTRING]"]));
            SC_Trace.Write("Old [HOSTSERVERDBNAME]: {0}", values["[HOSTSERVERDBNAME]"]);
            SC_Trace.Write("Old [HOSTSERVERDBSQLSERVER]: {0}", values["[HOSTSERVERDBSQLSERVER]"]);

            // Overrides the stored values with the supplied connection; for example "Data
            // Source=sql01;Initial Catalog=Db1" gives [HOSTSERVERDBNAME] "Db1" and
            // [HOSTSERVERDBSQLSERVER] "sql01".
            values["[HOSTSERVERCONNECTIONSTRING]"] = connectionString;
            values["[HOSTSERVERDBNAME]"] = sqlConnectionStringBuilder.InitialCatalog;
            values["[HOSTSERVERDBSQLSERVER]"] = sqlConnectionStringBuilder.DataSource;

            SC_Trace.Write("New [HOSTSERVERCONNECTIONSTRING]: {0}", RemovePassword(values["[HOSTSERVERCONNECTIONSTRING]"]));
            SC_Trace.Write("New [HOSTSERVERDBNAME]: {0}", values["[HOSTSERVERDBNAME]"]);
            SC_Trace.Write("New [HOSTSERVERDBSQLSERVER]: {0}", values["[HOSTSERVERDBSQLSERVER]"]);

            Execute(values);
        }

        /// <summary>
        /// Returns false if any step throws, including a failed DAC deployment, and true otherwise.
        /// nodac skips the package deployment, and updateVariables writes every dictionary entry
        /// back through UpdateHostserverDB after DoWork.
        /// </summary>
        public static bool Execute(Dictionary<string, string> varArray, bool nodac = false, bool updateVariables = false)
        {
            SC_Trace.WriteIndent("Start database upgrade");
            SC_Trace.Write("Deploy dacpac: {0}", !nodac);
            SC_Trace.Write("Update vars: {0}", updateVariables);

            bool success = true;

            try
            {
                SC_Trace.Instantiate();
                SC_Trace.LogToConsole = true;

                ConfigureDBs cfgDb = new ConfigureDBs();
                cfgDb.VarArray = varArray;

                // Set before the SC_Product constructor runs so that the constructor sees it.
                SC_Product.QuickLoad = true;
                cfgDb.ProductConfig = new SC_Product("Product.config");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load("Product.config");
                // In XPath 1.0 a comparison with a missing attribute is false, so structure
                // elements with no type attribute are kept; only those typed as something other
                // than 'Azure' are dropped before CfgDataModel is built from this document.
                foreach (XmlNode structureToRemove in xmlDoc.DocumentElement.SelectNodes("datamodel/structure[@type!='Azure']"))
                {
                    SC_Trace.Write("Removed unnecessary type.");
                    structureToRemove.ParentNode.RemoveChild(structureToRemove);
                }

                SC_Trace.Write("Set install dir");
                try
                {
                    // The indexer throws KeyNotFoundException when the key is absent, which
                    // selects the fallback below. GetVarsFromDB always supplies [INSTALLDIR], so
                    // the fallback only applies to dictionaries built by other callers.
                    cfgDb.ProductConfig.InstallDir = cfgDb.VarArray["[INSTALLDIR]"];
                }
                catch (Exception)
                {
                    SC_Trace.WriteWarning("No [INSTALLDIR] variable found, assume default.");
                    cfgDb.ProductConfig.InstallDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "CALRELIO belbera");
                }

                SC_Trace.Write("Load datamodel");
                cfgDb.ProductConfig.DataModel = new CfgDataModel(xmlDoc.DocumentElement);
                cfgDb.ProductConfig.DataStructureType = StructureType.Azure;
                // Throws if Product.config has no Azure structure or it has no databases; only the
                // first database receives runtime info taken from [HOSTSERVERCONNECTIONSTRING].
                CfgDataStructure db = cfgDb.ProductConfig.DataModel.DataStructures[StructureType.Azure];
                db.Databases[0].MainConnection.RuntimeDbInfo = DatabaseFunctions.GetDBConnectionInfo(cfgDb.VarArray["[HOSTSERVERCONNECTIONSTRING]"]);

                // run all variable updates that needs [HOSTSERVERCONNECTIONSTRING]
                foreach (CfgDatabaseInfo database in db.Databases)
                {
                    SC_Trace.Write("Setting: {0}", database.Name);
                    cfgDb.SetVariable(database.MainConnection.DbNameToken, database.MainConnection.RuntimeDbInfo.DatabaseName);
                    cfgDb.SetVariable(database.MainConnection.ServerToken, database.MainConnection.RuntimeDbInfo.Server);
                    cfgDb.SetVariable(database.MainConnection.ConnectionStringToken, database.MainConnection.RuntimeDbInfo.ConnectionString);

                    // Each alternate connection's tokens get the main connection's database,
                    // server and connection string, so every alternate token resolves to the same
                    // database.
                    foreach (string key in database.AltConnections.Keys)
                    {
                        CfgAltConnectionInfo connection = database.AltConnections[key];
                        cfgDb.SetVariable(connection.DbNameToken, database.MainConnection.RuntimeDbInfo.DatabaseName);
                        cfgDb.SetVariable(connection.ServerToken, database.MainConnection.RuntimeDbInfo.Server);
                        cfgDb.SetVariable(connection.ConnectionStringToken, database.MainConnection.RuntimeDbInfo.ConnectionString);
                    }
                }

                // Script paths are taken from the Scripts folder of the current working directory,
                // as are the relative paths "Product.config" and the dacpac path.
                cfgDb.OverrideScriptsDirectory = Path.Combine(Environment.CurrentDirectory, "Scripts");
                DatabaseFunctions.FakeAzure = true;

                // deploy the DAC package
                if (!nodac && !DeployDac(cfgDb.VarArray["[HOSTSERVERCONNECTIONSTRING]"], cfgDb.VarArray["[HOSTSERVERDBNAME]"], string.Format(@"Scripts\{0}", "SourceCode.Data.All.dacpac")))
                {
                    throw new InvalidOperationException("Dac package deployment failed.");
                }

                // DoWork runs with variable write-back turned off; it is only turned back on when
                // updateVariables is set.
                cfgDb.DoNotUpdateVariables = true;
                cfgDb.DoWork();

                if (updateVariables)
                {
                    cfgDb.HostServerDBConnectionString = cfgDb.VarArray["[HOSTSERVERCONNECTIONSTRING]"];
                    cfgDb.DoNotUpdateVariables = false;
                    foreach (KeyValuePair<string, string> kvp in varArray)
                    {
                        cfgDb.UpdateHostserverDB(kvp.Key, kvp.Value);
                    }
                }

                // A default of "True" is only needed for dictionaries built by other callers,
                // because GetVarsFromDB always adds this key.
                if (!cfgDb.VarArray.ContainsKey("[USESQLENCRYPTION]"))
                {
                    cfgDb.VarArray.Add("[USESQLENCRYPTION]", "True");
                }

                // Errors inside this call are only traced, so they never make Execute return
                // false.
                EnsureEncryptionSqlFunction(cfgDb.VarArray["[USESQLENCRYPTION]"], cfgDb.VarArray["[HOSTSERVERCONNECTIONSTRING]"]);
            }
            catch (Exception ex)
            {
                SC_Trace.WriteError("Could not do database upgrade: {0}", ex.ToString());
                success = false;
            }
            SC_Trace.WriteUnindent("End database upgrade");
            return success;
        }

        /// <summary>
        /// Drops and recreates [Utility].[EncryptionInSql], which returns 1 when the value equals
        /// 'True' and 0 otherwise. For example, "True" produces IF N'True' = N'True' RETURN 1,
        /// while a null value is treated as an empty string and yields 0. Single quotes are doubled
        /// so the value stays one string literal. Any failure is traced and swallowed.
        /// </summary>
        public static void EnsureEncryptionSqlFunction(string useSqlEncryption, string connectionString)
        {
            SC_Trace.WriteIndent("Start EnsureEncryptionSqlFunction");
            try
            {
                StringBuilder script = new StringBuilder();
                script.AppendFormat("CREATE FUNCTION [Utility].[EncryptionInSql] () RETURNS BIT WITH SCHEMABINDING AS BEGIN IF N'{0}' = N'True' RETURN 1; RETURN 0; END", (useSqlEncryption ?? string.Empty).Replace("'", "''"));

                // The drop comes first because CREATE FUNCTION fails when the function already
                // exists; the type list covers scalar, inline, table-valued and CLR scalar and
                // table functions.
                DBQuery.RunQuery("IF EXISTS (SELECT  * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[Utility].[EncryptionInSql]') AND type IN ( N'FN', N'IF', N'TF', N'FS', N'FT')) DROP FUNCTION[Utility].[EncryptionInSql]", connectionString, true);

                DBQuery.RunQuery(script.ToString(), connectionString, true);
            }
            catch (Exception ex)
            {
                SC_Trace.WriteError("Could not ensure EncryptionInSql function: {0}", ex.ToString());
            }
            SC_Trace.WriteUnindent("End EnsureEncryptionSqlFunction");
        }

        /// <summary>
        /// Returns false when an exception occurs or when any error message arrived during
        /// deployment. The flag is reset first so that an error from an earlier call does not carry
        /// over.
        /// </summary>
        public static bool DeployDac(string connectionString, string dbName, string package)
        {
            DacpacDeployHasError = false;
            SC_Trace.WriteIndent("Start deploy dac package");
            SC_Trace.Write("Connection string: {0}", RemovePassword(connectionString));
            SC_Trace.Write("Database name: {0}", dbName);
            SC_Trace.Write("Package: {0}", package);

            try
            {
                var svc = new DacServices(connectionString);
                // Deployment proceeds even when schema changes could lose data, and even when the
                // package targets a different SQL platform than the server.
                var options = new DacDeployOptions { BlockOnPossibleDataLoss = false, AllowIncompatiblePlatform = true };
                var dac = DacPackage.Load(package);
                SC_Trace.Write("Start deploying Dac");
                // The handler is attached before Deploy so that errors reported during deployment
                // set DacpacDeployHasError.
                svc.Message += new EventHandler<DacMessageEventArgs>(svc_Message);
                List<string> scripts = new List<string>();
                scripts.Add(@"Scripts\Smartbox.SmartboxObject.TableName.PreDeploy.sql");
                foreach (string script in scripts)
                {
                    // A missing pre-deploy script only produces a warning; deployment continues.
                    if (File.Exists(script))
                    {
                        DBQuery.RunQuery(DBQuery.GetScriptSectionsFromFile(script), connectionString, true);
                    }
                    else
                    {
                        SC_Trace.WriteWarning("Could not find PreUpgrade script: " + script);
                    }
                }

                // The third argument allows an existing database with this name to be upgraded in
                // place.
                svc.Deploy(dac, dbName, true, options);

                // The same list is reused for the post-deploy scripts, which run only after Deploy
                // returns without throwing.
                scripts.Clear();
                scripts.Add(@"Scripts\Smartbox.SmartboxObject.TableName.PostDeploy.sql");
                foreach (string script in scripts)
                {
                    if (File.Exists(script))
                    {
                        DBQuery.RunQuery(DBQuery.GetScriptSectionsFromFile(script), connectionString, true);
                    }
                    else
                    {
                        SC_Trace.WriteWarning("Could not find PostUpgrade script: " + script);
                    }
                }

                SC_Trace.Write("Dac deployed");
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not deploy dac: {0}", ex.ToString());
                // The exception path returns before the error flag is checked.
                return false;
            }
            SC_Trace.WriteIndent("End deploy dac package");
            // Deploy may finish without throwing even though it reported errors through the
            // message event, so this flag decides the result.
            if (DacpacDeployHasError)
            {
                SC_Trace.WriteIndent("deploy dac package failed");
                return false;
            }
            SC_Trace.WriteIndent("deploy dac package succeeded");

            return true;
        }

        /// Indicates Dacpac deploy error occurred
        public static bool DacpacDeployHasError { get; private set; }

        /// catches the dac package messages/error
        static void svc_Message(object sender, DacMessageEventArgs e)
        {
            // Only error messages set the flag; warnings and informational messages are just
            // traced.
            if (e.Message.MessageType == DacMessageType.Error)
            {
                SC_Trace.WriteError("{0}", e.Message);
                DacpacDeployHasError = true;
                return;
            }

            SC_Trace.Write("{0}", e.Message);
        }

        public static string GetVariableFromDb(string token, string connectionString)
        {
            string result = string.Empty;
            // Single quotes in the token are doubled so it stays a literal. The result is an empty
            // string when FirstResult is null, for example when no row matches.
            var variableQuery = DBQuery.RunQuery(string.Format("SELECT [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '{0}'", (token ?? string.Empty).Replace("'", "''")), connectionString, true);
            if (variableQuery.FirstResult != null)
            {
                result = variableQuery.FirstResult;
            }
            return result;
        }

        /// <summary>
        ///  gather variables from source db
        /// </summary>
        public static Dictionary<string, string> GetVarsFromDB(string connectionString)
        {
            SC_Trace.WriteIndent("Start get vars from DB");

            // this is the list of variables we want to return
            Dictionary<string, string> returnVariables = new Dictionary<string, string>();

            // used to check that we are not using SQL DECRYPTBYKEY for encrypted variables
            bool useSqlEncryption;
            string useSqlEncryptionValue = GetVariableFromDb("[USESQLENCRYPTION]", connectionString);
            // An explicit value goes through bool.Parse, which throws FormatException for anything
            // but true or false. When the value is missing or empty, SQL encryption is assumed on
            // exactly when [AZURE_THUMBPRINT] is empty or absent.
            if (string.IsNullOrEmpty(useSqlEncryptionValue))
            {
                useSqlEncryption = string.IsNullOrEmpty(GetVariableFromDb("[AZURE_THUMBPRINT]", connectionString));
            }
            else
                useSqlEncryption = bool.Parse(useSqlEncryptionValue);

            SC_Trace.Write(string.Format("Use sql encryption: {0}", useSqlEncryption));

            var queryResult = DBQuery.RunQuery(
                @"SELECT [VariableToken], [VariableValue] FROM [HostServer].[Configuration]", connectionString, true);

            foreach (DBQueryResultRow resultsRow in queryResult)
            {
                string variableToken = resultsRow["VariableToken"];


                // cater for the old-school machine specific variables
                if (variableToken.Equals(SC_Product.MachineVariable))
                {
                    SC_Trace.Write("Loading machine specific variables for: {0}", SC_Product.MachineVariable);

                    var machineVars = new XmlDocument();
                    machineVars.LoadXml(resultsRow["VariableValue"]);
                    var varNodes = machineVars.SelectNodes(@"//Var");

                    foreach (XmlNode varNode in varNodes)
                    {
                        SC_Trace.Write("Add: {0}, Value: {1}", varNode.Attributes["Name"].Value, varNode.Attributes["Value"].Value);
                        // AddOrUpdate lets whichever row or Var node comes later in the result
                        // overwrite earlier values for the same token.
                        AddOrUpdate(varNode.Attributes["Name"].Value, varNode.Attributes["Value"].Value, returnVariables);
                    }
                }
                else
                {
                    // make sure I only decrypt when the sql level encryption is on
                    if (SC_Product.EncryptedVariables.Contains(variableToken) && useSqlEncryption)
                    {
                        SC_Trace.Write("Load encrypted variable: {0}", variableToken);
                        StringBuilder commandBuilder = new StringBuilder();
                        // Opens the symmetric key with the certificate, decrypts this token's
                        // value as NVARCHAR(MAX) and closes the key again, all in a single batch.
                        commandBuilder.AppendFormat("OPEN SYMMETRIC KEY [SCSSOKey] DECRYPTION BY CERTIFICATE [SCHostServerCert]; " +
                                "SELECT CONVERT(NVARCHAR(MAX), DecryptByKey(VariableValue)) AS 'Decrypted' " +
                                "FROM [HostServer].[Configuration] WHERE [VariableToken]='{0}' " +
                                "CLOSE SYMMETRIC KEY SCSSOKey; ",
                            variableToken.Replace("'", "''"));
                        DBQueryResultList queryResult2 = DBQuery.RunQuery(commandBuilder.ToString(), connectionString, true);
                        string variableValue = queryResult2.FirstResult;
                        // An empty result or one containing a NUL character counts as a failed
                        // decryption and is stored as an empty string.
                        if (string.IsNullOrEmpty(variableValue))
                        {
                            SC_Trace.Write("Could not decrypt variable: {0} using empty value", variableToken);
                            variableValue = string.Empty;
                        }
                        else if (variableValue.Contains('\0'))
                        {
                            SC_Trace.Write("Encryption corrupted for: {0} using empty value", variableToken);
                            variableValue = string.Empty;
                        }
                        AddOrUpdate(variableToken, variableValue, returnVariables);
                    }
                    else
                    {
                        // Encrypted tokens are masked in the trace. When SQL encryption is off,
                        // their stored value is taken as is, without decryption.
                        SC_Trace.Write("Add: {0}, Value: {1}", variableToken, SC_Product.EncryptedVariables.Contains(variableToken) ? "******" : resultsRow["VariableValue"]);
                        AddOrUpdate(variableToken, resultsRow["VariableValue"], returnVariables);
                    }
                }
            }

            // Only a missing key is filled in, with "True" or "False" from bool.ToString; a stored
            // empty value stays empty.
            if (!returnVariables.ContainsKey("[USESQLENCRYPTION]"))
            {
                returnVariables.Add("[USESQLENCRYPTION]", (!returnVariables.ContainsKey("[AZURE_THUMBPRINT]") || string.IsNullOrEmpty(returnVariables["[AZURE_THUMBPRINT]"])).ToString());
            }

            if (!returnVariables.ContainsKey("[INSTALLDIR]"))
            {
                // [INSTALLDIR] is always the local DefaultFolderPaths.InstallDir, whatever the
                // database stored.
                returnVariables.Add("[INSTALLDIR]", DefaultFolderPaths.InstallDir);
            }
            else
            {
                returnVariables["[INSTALLDIR]"] = DefaultFolderPaths.InstallDir;
            }

            if (!returnVariables.ContainsKey("[USERSNAME_SIMPLE]"))
            {
                try
                {
                    // Takes the part after the first backslash, so "CORP\svc" gives "svc". A
                    // missing [USERSNAME] or one without a backslash throws, which is ignored, and
                    // the key stays absent.
                    string usersSimple = returnVariables["[USERSNAME]"].Split('\\')[1];
                    returnVariables.Add("[USERSNAME_SIMPLE]", usersSimple);
                }
                catch
                {
                }
            }

            EnsureVisualStudioDirValues(returnVariables);

            SC_Trace.WriteUnindent("End get vars from DB, variables loaded: {0}", returnVariables.Count);

            return returnVariables;
        }

        /// <summary>
        /// Adds the specified key/value pair to the returnVariables, or updates if values exists
        /// </summary>
        /// <param name="key">The variable token to add/update</param>
        /// <param name="value">The variable value to add/update</param>
        /// <param name="values">All variables</param>
        public static void AddOrUpdate(string key, string value, Dictionary<string, string> values)
        {
            // Equivalent to assigning through the indexer: later values replace earlier ones for
            // the same key.
            if (values.ContainsKey(key))
            {
                values[key] = value;
                return;
            }
            values.Add(key, value);
        }

        /// <summary>
        /// Ensures that the VS variables exist.
        /// </summary>
        /// <param name="values">Existing variables</param>
        public static void EnsureVisualStudioDirValues(Dictionary<string, string> values)
        {
            SC_Trace.WriteIndent("Start:  Ensure VS variables on database upgrade");

            // Only keys that already exist with an empty value are filled; absent keys are never
            // added. Note the fixed mapping below, where [VS15DIR] reads VS140COMNTOOLS.
            List<string> variablesToSet = new List<string>() { "[VS10DIR]", "[VS11DIR]", "[VS12DIR]", "[VS15DIR]" };
            string VariableValue = string.Empty;
            string key = string.Empty;

            try
            {
                foreach (string variableToSet in variablesToSet)
                {
                    // Reset on each pass so that a key from the previous variable is not reused
                    // for one that needs no filling.
                    key = string.Empty;
                    if (values.ContainsKey(variableToSet)
                        && string.IsNullOrEmpty(values[variableToSet]))
                    {
                        switch (variableToSet)
                        {
                            case "[VS10DIR]":
                                key = "VS100COMNTOOLS";
                                break;

                            case "[VS11DIR]":
                                key = "VS110COMNTOOLS";
                                break;

                            case "[VS12DIR]":
                                key = "VS120COMNTOOLS";
                                break;

                            case "[VS15DIR]":
                                key = "VS140COMNTOOLS";
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(key) && Environment.GetEnvironmentVariable(key) != null)
                    {
                        // Lowercases the path and replaces every "tools" with "IDE", so
                        // "C:\VS\Common7\Tools\" becomes "c:\vs\common7\IDE\". Unset environment
                        // variables leave the value empty.
                        VariableValue = Environment.GetEnvironmentVariable(key).ToLower().Replace("tools", "IDE");
                        SC_Trace.Write("VariabletoSet: {0}", variableToSet);
                        SC_Trace.Write("VariableValue: {0}", VariableValue);
                        AddOrUpdate(variableToSet, VariableValue, values);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining variables from being processed, but it does not
                // propagate.
                SC_Trace.WriteError("VS variable could not be set: {0}", ex);
            }

            SC_Trace.WriteUnindent("End : Ensure VS variables on database upgrade");
        }

        /// <summary>
        /// Runs UpdateDBwithVariables steps on the HostServerDBConnectionString db,
        /// after this has been set all other connections can be updated..
        /// </summary>
        /// <param name="vars"></param>
        public static void UpdateDbWithVariables(Dictionary<string, string> vars)
        {
            // Requires a [HOSTSERVERCONNECTIONSTRING] key, otherwise KeyNotFoundException is
            // thrown. Variable write-back is enabled before UpdateDBwithVariables runs.
            var cfg = new SourceCode.Database.Configuration.ConfigureDBs() as ConfigureBase;

            cfg.VarArray = vars;
            cfg.DoNotUpdateVariables = false;
            cfg.HostServerDBConnectionString = vars["[HOSTSERVERCONNECTIONSTRING]"];
            cfg.UpdateDBwithVariables();
        }

        /// <summary>
        /// Returns the connection string with its password hidden, for logging.
        /// </summary>
        private static string RemovePassword(string connectionString)
        {
            try
            {
                var builder = new SqlConnectionStringBuilder(connectionString);
                // Only a non-empty password is masked; connections using integrated security pass
                // through unchanged apart from the builder's keyword normalization.
                if (!string.IsNullOrEmpty(builder.Password))
                {
                    builder.Password = "******";
                }
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                // An unparsable connection string is logged as empty, so tracing never throws
                // here.
                return string.Empty;
            }
        }
    }
}
