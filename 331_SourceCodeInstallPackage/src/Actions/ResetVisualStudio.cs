/*
 * Resets the Visual Studio toolboxes through VisualStudioToolbox.ResetToolBoxes and ignores the
 * target. It returns that call's result, or false when it throws, logging an error in both failure
 * cases.
 */
using System;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;
namespace SourceCode.Install.Package.Actions
{
    public class ResetVisualStudio : ActionBase
    {
        public override bool Execute(ITarget target)
        {
            Log.WriteIndent("Start reset toolboxes");

            bool result = false;
            try
            {
                result = VisualStudioToolbox.ResetToolBoxes();
                if (!result)
                {
                    Log.WriteError("Failed to reset visual studio toolbox");
                }
            }
            catch (Exception ex)
            {
                Log.WriteError($"Could not do toolbox reset: {ex.ToString()}");
            }

            Log.WriteUnindent($"End reset toolboxes, result: {result}");

            return result;
        }
    }
}
