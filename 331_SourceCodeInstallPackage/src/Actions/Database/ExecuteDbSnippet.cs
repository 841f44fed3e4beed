/*
 * Runs one SQL batch on the target's connection. The batch is either literal text from the Snippet
 * parameter or a named string constant of DBSnippets filled with comma-separated Parameters.
 * Populate loads all inputs into InputTokens, and Execute resolves the text, runs it and turns any
 * failure into a logged false result.
 */
using System.Linq;

namespace SourceCode.Install.Package.Actions.Database
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Reflection;
    using SourceCode.Install.Logging;
    using SourceCode.Install.SQL;
    using SourceCode.Install.VariableStore;

    public class ExecuteDbSnippet : AnalyzableAction
    {
        /// <summary>
        /// Holds the loaded inputs; TargetParameters is read from it, so both describe the same
        /// parameter set.
        /// </summary>
        public readonly Tokens InputTokens = new Tokens();

        public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

        public override bool Check()
        {
            // No state is checked; the result is always true.
            return true;
        }

        public override bool Execute()
        {
            var result = true;

            Log.WriteIndent("Start executing DB snippet");

            var snippetString = InputTokens.Snippet;

            try
            {
                if (!string.IsNullOrEmpty(InputTokens.SnippetName))
                {
                    if (!string.IsNullOrEmpty(InputTokens.Snippet))
                    {
                        throw new Exception("Cannot use defined snippet along with a given snippet.");
                    }
                    // GetField finds only public fields. An unknown name yields null, so the next
                    // line throws and the catch reports it; a field that is not a constant also
                    // throws there.
                    var lookupField = typeof(DBSnippets).GetField(InputTokens.SnippetName);
                    snippetString = lookupField.GetRawConstantValue() as string;

                    // Example: Parameters [A],[B] is split into two entries, each resolved through
                    // SmartVariables, and they fill {0} and {1}. Without Parameters, the snippet
                    // is formatted with no arguments, so any placeholder in it makes string.Format
                    // throw.
                    var parameters = InputTokens.Parameters == null
                        ? new object[0]
                        : InputTokens.Parameters.Split(',').Select(SmartVariables.GetSmartVariable).ToArray();

                    snippetString = string.Format(snippetString, parameters);
                }

                if (string.IsNullOrEmpty(snippetString))
                {
                    throw new Exception(
                        "Unable to run empty snippet, provide either a Snippet defined in the DBSnippets class or a SQL string.");
                }


                DBQuery.RunQuery(snippetString, InputTokens.ConnectionString, 5, true, CommandType.Text, new SqlParameter[] { });

                // LastException is rethrown so that the single catch handles every failure path.
                if (!string.IsNullOrEmpty(DBQuery.LastException))
                {
                    throw new Exception(DBQuery.LastException);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteError($"Could execute DB snippet: {ex}");
            }

            Log.WriteUnindent($"End. Result: {result}");
            return result;
        }

        public override bool Populate(Targets.Target target)
        {
            return InputTokens.Load(target);
        }

        public class Tokens : SqlTokenPayload
        {
            [InputParameter("Parameters")]
            public string Parameters { get; set; }

            [InputParameter("Snippet")]
            public string Snippet { get; set; }

            [InputParameter("SnippetName")]
            public string SnippetName { get; set; }
        }
    }
}
