/*
 * Reminder modes numbered 2, 5 and 6, with no member for 0.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum ReminderMode { mailReminder = 2, redirect = 5, smoReminder = 6 }
}
