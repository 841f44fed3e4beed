/*
 * Replaces variable tokens in the file named by FileName with the action's variable values and
 * writes the result back to the same file. A target that is not a Target, a missing file or a
 * failed write is logged and reported as false.
 */
using System;
using System.IO;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.IO;
namespace SourceCode.Install.Package.Actions
{
    public class ReplaceTokens : ActionBase
    {
        public override bool Execute(ITarget target)
        {
            Log.WriteIndent("Start ReplaceTokens");

            bool result = false;

            try
            {
                Target t = target as Target;
                if (!(target is Target))
                {
                    throw new Exception("Invalid target specified.");
                }
                string fullname = t.GetValue(TargetParameters["FileName"]);
                string fileContents = ActionVariables.ReplaceVariables(File.ReadAllText(fullname), false);
                // File.ReadAllText has already closed the file, so only the unlock remains before
                // overwriting it; File.WriteAllText writes UTF-8 without a byte order mark.
                IOHelper.UnlockFile(fullname);
                File.WriteAllText(fullname, fileContents);
                result = true;
            }
            catch (Exception ex)
            {
                Log.WriteError($"Could not replace tokens: {ex}");
            }
            Log.WriteUnindent($"End ReplaceTokens, Result: {result}");

            return result;
        }

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {

           new TargetParameter("FileName", true)
           {
               Required = true,
               DesiredvalueType = DesiredValueType.File
           }
        };

    }

}
