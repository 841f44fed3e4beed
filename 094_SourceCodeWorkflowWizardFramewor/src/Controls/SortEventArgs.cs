/*
 * Delegate type for sort events, carrying a SortEventArgs.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    public delegate void SortEventHandler(object sender, SortEventArgs args);
}
