/*
 * Yes/No required flag, where Yes has value zero and is the default.
 */
namespace SourceCode.Workflow.Design.InfoPath
{
    public enum Required : int
    {
        Yes,
        No
    }
}
