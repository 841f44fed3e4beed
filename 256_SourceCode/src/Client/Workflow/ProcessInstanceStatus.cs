/*
 * Lifecycle states of a process instance; Error is member 0, so a default-initialised status reads
 * as Error.
 */
namespace SourceCode.Client.Workflow
{
    public enum ProcessInstanceStatus
    {
        Error,

        Running,

        Active,
        
        Completed,

        Stopped,

        Deleted,

        New
    }
}
