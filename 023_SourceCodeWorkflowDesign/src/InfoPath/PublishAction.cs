/*
 * Two publish actions: a general publish, or browser-enabling the forms.
 */
namespace SourceCode.Workflow.Design.InfoPath
{
    public enum PublishAction : int
    {
        General,
        BrowserEnableForms,
    }
}
