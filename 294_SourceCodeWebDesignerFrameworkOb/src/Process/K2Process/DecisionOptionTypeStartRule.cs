/*
 * Start rule choices; alwaysStart is 0, which makes it the default value.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum DecisionOptionTypeStartRule { alwaysStart = 0, conditionalStart = 1 }
}
