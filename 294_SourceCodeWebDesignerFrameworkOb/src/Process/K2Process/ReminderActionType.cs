/*
 * Reminder action types; Deadline and Time implicitly take 4 and 5.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum ReminderActionType { On = 1, After = 2, Before = 3, Deadline, Time }
}
