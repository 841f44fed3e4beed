/*
 * Delegate types for time-selection changes and for a SmartWindow that is opening.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    public delegate void TimeSelectionChangedHandler(object sender);

    internal delegate void SmartWindowOpeningHandler(SmartWindow window);
}
