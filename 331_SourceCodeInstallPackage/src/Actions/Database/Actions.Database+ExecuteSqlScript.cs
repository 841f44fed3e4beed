/*
 * Runs a SQL script file from the package against a database after substituting the tokens in it.
 * Populate must run first: it stores the target and loads the input tokens, which Execute then
 * uses for the connection string, an optional destination install, the replacement list and an
 * extra variable store. Execute extracts the script to the temp folder and applies, in order, the
 * literal replacements, the Azure filegroup rewrite, the install variables and any named resource
 * variables. It writes the result back as Unicode and runs it in a transaction. Success records
 * the target against the database, while any failure is logged and makes Execute return false.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.Database
{
    public class ExecuteSqlScript : AnalyzeableInstallFile
    {
        /// <summary>
        /// Holds the values that Populate loads. TargetParameters exposes the parameter set of
        /// these tokens, so the declared inputs come from the Tokens properties.
        /// </summary>
        public readonly Tokens InputTokens = new Tokens();
        public Target CurrentTarget;
        public override TargetParameterCollection TargetParameters
        {
            get { return InputTokens.TargetParameters; }
        }

        public class Tokens : SqlTokenPayload
        {
            [InputParameter("Destination")]
            public string Destination { get; set; }

            [InputParameter("Replace")]
            public string Replace { get; set; }

            [InputParameter("AdditionalVariableStore")]
            public string AdditionalVariableStore { get; set; }
        }

        /// <summary>
        /// Replacements is a pipe-separated list of old&gt;&gt;new pairs, applied in order with
        /// plain string replacement. For "A&gt;&gt;B|C&gt;&gt;''" every A becomes B, and then every
        /// C is removed, because '' stands for an empty string. An entry without &gt;&gt; splits
        /// into one element, so reading arr[1] throws.
        /// </summary>
        public static string RunReplacements(string tokenizedScript, string replacements)
        {
            if (string.IsNullOrEmpty(replacements))
            {
                return tokenizedScript;
            }

            foreach (var replacement in replacements.Split('|'))
            {
                var arr = Regex.Split(replacement, ">>");
                var old = arr[0];
                var newOne = arr[1];

                if (newOne == "''")
                {
                    newOne = string.Empty;
                }

                tokenizedScript = tokenizedScript.Replace(old, newOne);
            }

            return tokenizedScript;
        }

        #region SqlAction Members

        public override bool Check()
        {
            Log.Write("ExecuteSqlScript: {0}",CurrentTarget.ID);
            return true;
        }

        public override bool Execute()
        {
            if (!string.IsNullOrEmpty(InputTokens.Destination))
            {
                Install(CurrentTarget, this);
            }

            // The temp file is named after this file's Name, so each run overwrites it, and it is
            // later rewritten with the de-tokenized text.
            var tempFile = Path.Combine(Path.GetTempPath(), Name);

            ExtractFile(tempFile, this);
            var tokenizedScript = File.ReadAllText(tempFile);

            tokenizedScript = RunReplacements(tokenizedScript, InputTokens.Replace);
            // The Azure rewrite sees the script after the literal replacements have been applied.
            tokenizedScript = DoAzureSpesificReplacements(InputTokens.ConnectionString, tokenizedScript);

            Log.Write("Replace script tokens from : {0}", tempFile);

            tokenizedScript = Store.Variables.ReplaceVariables(tokenizedScript, false);

            var additionalVariableStore = InputTokens.AdditionalVariableStore;
            if (!string.IsNullOrEmpty(additionalVariableStore))
            {
                // Resolves variables from the named resource store after the install-variable
                // pass.
                tokenizedScript = ResourceVariablesService.Instance[additionalVariableStore].ReplaceVariables(tokenizedScript, false);
            }

            Log.Write("Write back de-tokenized script.");
            File.WriteAllText(tempFile, tokenizedScript, Encoding.Unicode);

            try
            {
                // A non-empty DBQuery.LastException after the run is turned into an exception. It
                // then reaches the same catch, which logs it and makes Execute return false.
                DBQuery.ExecuteTransactionalScript(tempFile, InputTokens.ConnectionString,5,5000);

                if (!string.IsNullOrEmpty(DBQuery.LastException))
                {
                    throw new Exception("Script execution exception: " + DBQuery.LastException);
                }

                Log.Write("Script execute successful");

                // Update the Db
                ActionHelper.UpdateDbForTarget(InputTokens.ConnectionString,CurrentTarget.ID,"");
            }
            catch (Exception ex)
            {
                Log.WriteError("Script execute failed: {0}", ex.ToString());
                return false;
            }

            return true;
        }

        public override bool Populate(Target target)
        {
            CurrentTarget = target;
            return InputTokens.Load(target);
        }

        public override bool Uninstall(Target target)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// For now this is the most simplistic approach to detecting that some of the scripts has to be done differently for the Azure database
        /// Azure doesnt support file group placements. So we just replate them with PRIMARY instead
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tokenizedScript"></param>
        /// <returns></returns>
        private static string DoAzureSpesificReplacements(string connection, string tokenizedScript)
        {
            // Only clauses of the exact form ON [FG_name]; are changed, so ON [FG_Data]; becomes
            // ON [PRIMARY];. Connections that are not Azure get the script back untouched.
            var isAzure = SqlHelper.IsAzure(connection);
            if (!isAzure)
            {
                return tokenizedScript;
            }
            var regex = new Regex("ON \\[FG_\\w+];");
            tokenizedScript = regex.Replace(tokenizedScript, "ON [PRIMARY];");

            return tokenizedScript;
        }

    }
}
