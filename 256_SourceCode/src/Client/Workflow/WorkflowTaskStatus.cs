/*
 * Task states; NotSet comes last, so the default value 0 is Available, not NotSet.
 */
namespace SourceCode.Client.Workflow
{
    public enum WorkflowTaskStatus
    {
        Available,
        Open,
        Allocated,
        Sleep,
        Completed,
        NotSet
    }
}
