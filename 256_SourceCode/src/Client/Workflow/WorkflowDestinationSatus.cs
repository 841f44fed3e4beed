/*
 * Destination states; Active is member 0 and so is the default value.
 */
namespace SourceCode.Client.Workflow
{
    public enum WorkflowDestinationSatus
    {
        Active,
        Expired,
        Completed
    }
}
