/*
 * Yes/No repeating flag; Yes is zero and therefore the default value.
 */
namespace SourceCode.Workflow.Design.InfoPath
{
    public enum Repeating : int
    {
        Yes,
        No
    }
}
