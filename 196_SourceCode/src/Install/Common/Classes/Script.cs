/*
 * Describes one SQL script step of an installation: the files to run, the connection string, the
 * install state in which they run and whether they may run again. It is built either from an XML
 * node or from direct values, and both paths go through Initialize. Execute runs the files only
 * when the current state equals Condition. It can skip the run when a _SETTING row with the
 * display name already exists, and after a successful run it writes that row with FIXSTAMP. Errors
 * are traced and returned as false instead of being thrown.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Install.Common.Classes
{
    public class Script
    {
		/// <summary>
		/// On Execution the tool will create a _SETTING with Value = Current DateTime
		/// </summary>
		public const string FIXSTAMP = "DECLARE @FIXNAME AS NVARCHAR(128)                                    SET @FIXNAME = '{0}   '                                              IF EXISTS(SELECT * FROM _SETTING WHERE [Name]= @FIXNAME)             BEGIN                                                                    UPDATE _SETTING SET [Value] = GETDATE() WHERE [Name]= @FIXNAME   END                                                                  ELSE                                                                 BEGIN                                                                    INSERT INTO _SETTING([Name],[Value]) VALUES (@FIXNAME, GETDATE())END                                                                  SELECT * FROM _SETTING                                               ";
        /// <summary>
        /// Compared for equality with the currentState passed to Execute.
        /// </summary>
        public ExecutionCondition Condition;

        /// <summary>
        /// May contain variables that Execute replaces from configVars before connecting.
        /// </summary>
        public string Connectionstring;

        /// <summary>
        /// Also the [Name] of the _SETTING row that Execute checks and writes.
        /// </summary>
        public string DisplayName;
        
        /// <summary>
        /// Run in list order. Each path goes through variable replacement, and every file must
        /// exist.
        /// </summary>
        public List<string> ScriptFiles;

        public RepeatCondition RepeatCondition;

        /// <summary>
        /// Script Object to store and execute SQL Script logic
        /// </summary>
        /// <param name="node">XML node object (see XSD document for required attributes)</param>
        public Script(XmlNode node)
        {
            List<string> scriptFiles = new List<string>();
            // Each files/file child adds its path attribute, in document order.
            foreach (XmlNode fileNode in node.SelectNodes("files/file"))
            {
                scriptFiles.Add(Helper.GetAttributeValue(fileNode, "path"));
            }
            string repeatConditionString = Helper.GetAttributeValue(node, "repeatCondition", false);
            // Defaults to Never when the attribute is missing or empty, unlike the other
            // constructor, which defaults to Always. An unknown name makes Enum.Parse throw out of
            // the constructor.
            RepeatCondition repeatCondition = RepeatCondition.Never;
            if (!string.IsNullOrEmpty(repeatConditionString))
            {
                repeatCondition = (RepeatCondition)System.Enum.Parse(typeof(RepeatCondition), repeatConditionString);
            }
            Initialize(
                Helper.GetAttributeValue(node, "displayName"),
                scriptFiles,
                Script.GetConditionFromString(Helper.GetAttributeValue(node, "executionCondition")),
                Helper.GetAttributeValue(node, "connectionstring"),
                repeatCondition
                );
        }

		/// <summary>
        /// Create a new script object from the following values
        /// </summary>
        /// <param name="displayName">Name of the script to execute</param>
        /// <param name="scriptFile">Path to script file</param>
		/// <param name="condition">Execution Condition</param>
		/// <param name="connectionString">Connection String to use</param>
        /// <param name="repeatCondition">Condition for repeating execution of script</param>
        public Script(string displayName, string scriptFile, ExecutionCondition condition, string connectionString,
                      RepeatCondition repeatCondition = RepeatCondition.Always)
        {
            // Wraps the single file in a one-element list.
            Initialize(displayName, new List<string>() {scriptFile}, condition, connectionString, repeatCondition);
        }

        /// <summary>
        /// Method for converting string back to enum
        /// </summary>
        /// <param name="condition">String value of ExecutionCondition</param>
        /// <returns>Enum value of string, if condition is not valid return ExecutionCondition.PreConfig</returns>
        public static ExecutionCondition GetConditionFromString(string condition)
        {
            try
            {
                // Null and unknown names both land in the catch and fall back to PreConfig instead
                // of throwing.
                return (ExecutionCondition) System.Enum.Parse(typeof (ExecutionCondition), condition);
            }
            catch
            {
                SC_Trace.Write("Condition string is not a valid ExecutionCondition enum value, defaulting to ExecutionCondition.PreConfig");
                return ExecutionCondition.PreConfig;
            }
        }

        public bool Execute(Dictionary<string, string> configVars, ExecutionCondition currentState)
        {
            SC_Trace.WriteIndent("Start execution for: {0}", DisplayName);
            SQLExecuter se = new SQLExecuter(true);
            string sqlConn = Helper.ReplaceVars(Connectionstring, configVars);
            // Doubles single quotes so the name can sit inside a T-SQL string literal: "Add 'x'
            // column" becomes "Add ''x'' column".
            string safeName = (DisplayName ?? string.Empty).Replace("'", "''");

            bool bSuccess = true;

            try
            {
                if (Condition == currentState)
                {
                    // Only Never checks _SETTING, and any row with this name skips the run. Other
                    // repeat values run whenever the state matches.
                    if (RepeatCondition == RepeatCondition.Never &&
                        (
                            DBQuery.RunQuery(string.Format("SELECT 1 FROM _SETTING WHERE [Name] = '{0}'", safeName),
                                sqlConn, true)).Any())
                    {
                        SC_Trace.WriteUnindent("Existing entry found skip execution");
                        // Returns from inside try, so it unindents here because the closing trace
                        // below is not reached.
                        return true;
                    }
                    SC_Trace.Write("Execution condition met.");
                    // One DatabaseFunctions instance runs all the files.
                    DatabaseFunctions dbf = new DatabaseFunctions(7200);

                    foreach (string sqlScript in ScriptFiles)
                    {
                        string script = Helper.ReplaceVars(sqlScript, configVars);
                        // A missing file throws FileNotFoundException. The catch then leaves the
                        // remaining files unrun, writes no stamp and returns false.
                        if (File.Exists(script))
                        {
                            // The snapshot directory is created under a Snapshots folder next to
                            // the script file.
                            var snapSpot = IO.GetTimeStampedDirectory(Path.Combine(Path.GetDirectoryName(script), "Snapshots"), false);
                            dbf.RunScriptsEx(script, sqlConn, configVars, snapSpot, false, snapSpot);
                        }
                        else
                        {
                            throw new FileNotFoundException(string.Format("Could not find script file: {0}", script), script);
                        }
                    }

                    SC_Trace.Write("Execution complete, log and timestamp");
                    // The stamp is written only after every file ran without an exception. Its
                    // name is what the Never check finds on the next call.
                    string FIX_SQL = string.Format(FIXSTAMP, safeName);
                    se.ExecuteSQLScript(FIX_SQL, sqlConn);
                }
                else
                {
                    // A state mismatch is traced but still returns true.
                    SC_Trace.Write("Current state not valid for execution {0} != {1}", currentState, Condition);
                }
            }
            catch (System.Exception Ex)
            {
                // Any failure while checking, running or stamping is traced and returned as false.
                bSuccess = false;
                SC_Trace.Write("Script execution failed: {0}", Ex.ToString());
            }

            SC_Trace.WriteUnindent("Completed execution for: {0}", DisplayName);

            return bSuccess;
        }

        private void Initialize(string displayName, List<string> scriptFiles, ExecutionCondition condition, string connectionString, RepeatCondition repeatCondition)
        {
            DisplayName = displayName;
            ScriptFiles = scriptFiles;
            Condition = condition;
            Connectionstring = connectionString;
            RepeatCondition = repeatCondition;
        }
    }
}
