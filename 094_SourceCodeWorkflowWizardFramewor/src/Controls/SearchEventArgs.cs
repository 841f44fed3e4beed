/*
 * Delegate type for search events, carrying a SearchEventArgs.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    public delegate void SearchEventHandler(object sender, SearchEventArgs args);
}
