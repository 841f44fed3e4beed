/*
 * Replaces variable tokens in the file named by the target's FileName parameter and writes the
 * result back over that file. The whole text is read and passed through the variable store's
 * replacement, with a flag set for .json files. The file is then unlocked and overwritten. Any
 * exception is logged and the action returns false.
 */
using System;
using System.IO;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions.Xml
{
    /// <summary>
    /// This action class is used to replace tokens to other text, in an referenced <see cref="Documents.Document"/>
    /// </summary>
    public class ReplaceTokens : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("FileName", true) {Required = true, DesiredvalueType = DesiredValueType.File},
        };


        /// <summary>
        /// Executes the specified <see cref="ActionBase"/> action.
        /// </summary>
        /// <returns><c>True</c> if successful; otherwise <c>False</c>.</returns>
        public override bool Execute(Target target)
        {
            Log.WriteIndent("Start ReplaceTokens");
            var isSuccess = false;
            try
            {
                var fileTarget = target;
                // This check is inside the try, so a missing target is caught, logged as a failure
                // and returned as false.
                if (target == null)
                    throw new Exception("Invalid target specified.");

                var fileName = fileTarget.GetValue(TargetParameters["FileName"], true);

                var isJsonFile = fileName.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase);

                var fileData = Store.Variables.ReplaceVariables(File.ReadAllText(fileName), isJsonFile);

                // The file is unlocked only after its contents are already in memory, just before
                // it is overwritten.
                IOHelper.UnlockFile(fileName);
                File.WriteAllText(fileName, fileData);
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Log.WriteError("Could not replace tokens: {0}", ex);
            }

            Log.WriteUnindent("End ReplaceTokens, Result: {0}", isSuccess);
            return isSuccess;
        }
    }
}
