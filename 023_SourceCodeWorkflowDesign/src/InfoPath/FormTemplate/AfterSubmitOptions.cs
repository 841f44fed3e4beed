/*
 * Three values for what a form does after submit.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    public enum AfterSubmitOptions : int
    {
        close,
        keepOpen,
        openNew
    }
}
