/*
 * Three publish extensions: the FormTemplate PublishExtensions set without admin.
 */
namespace SourceCode.Workflow.Design.InfoPath
{
    public enum InfoPathPublishExtensions : int
    {
        share,
        wss,
        contentTypeTemplate,
    }
}
