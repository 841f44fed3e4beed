/*
 * Holds the receive-or-submit choice that IDataAdapter.Option reports for an adapter.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    public enum AdapterOptions : int
    {
        ReceiveData,
        SubmitData
    }
}
