/*
 * Resets Visual Studio toolboxes as an install action. Populate loads the required VisualStudio
 * token from the target, then Execute turns it into a version and passes one flag per version to
 * the toolbox reset, logging and returning the outcome.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.VisualStudio
{
    public class ResetVisualStudio : SimpleAction
    {
        public enum VisualStudio
        {
            VS2013,
            VS2015
        }


        public readonly Tokens InputTokens = new Tokens();

        public class Tokens : TokenPayload
        {
            [InputParameter("VisualStudio")]
            [Required]
            public string VisualStudio { get; set; }
        }

        public override bool Execute()
        {
            Log.WriteIndent("Start reset toolboxes");
            bool success = false;
            // Enum.Parse is case-sensitive here and throws for any value other than VS2013 or
            // VS2015. This line sits outside the try, so that exception is not caught in this
            // method.
            var vsOption = (VisualStudio)Enum.Parse(typeof(VisualStudio), InputTokens.VisualStudio);

            bool is2013 = (vsOption == VisualStudio.VS2013);
            bool is2015 = (vsOption == VisualStudio.VS2015);

            try
            {
                success = VisualStudioToolbox.ResetToolBoxes(is2013, is2015);
                if (!success)
                    Log.WriteError("Failed to reset visual studio toolbox");
            }
            catch (Exception ex)
            {
                Log.WriteError("Could not do toolbox reset: {0}", ex.ToString());
            }

            Log.WriteUnindent("End reset toolboxes, result: {0}", success);
            return success;
        }

        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }
    }
}
