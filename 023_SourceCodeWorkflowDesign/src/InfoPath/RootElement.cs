/*
 * Yes/No root element flag; the default value zero means Yes.
 */
namespace SourceCode.Workflow.Design.InfoPath
{
    public enum RootElement : int
    {
        Yes,
        No
    }
}
