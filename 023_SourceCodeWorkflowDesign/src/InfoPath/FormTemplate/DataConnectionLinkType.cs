/*
 * Two link kinds for a data connection: relative or store.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    public enum DataConnectionLinkType : int
    {
        relative,
        store
    }
}
