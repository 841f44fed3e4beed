/*
 * Four form template publish extensions, named in lowercase as they stand.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    public enum PublishExtensions : int
    {
        share,
        wss,
        contentTypeTemplate,
        admin,
    }
}
