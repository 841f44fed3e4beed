/*
 * Event platform states Enabled, Disabled and Deleted, numbered 1 to 3.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform
{
    public enum State { Enabled = 1, Disabled = 2, Deleted = 3 }
}
