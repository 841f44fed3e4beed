/*
 * Three publish exception severities; Error is zero, so it is the default.
 */
namespace SourceCode.Workflow.Design.InfoPath
{
    public enum PublishExceptionLevel : int
    {
        Error,
        Warning,
        Information,
    }
}
