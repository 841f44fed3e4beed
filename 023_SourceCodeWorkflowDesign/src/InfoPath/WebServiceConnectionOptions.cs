/*
 * Receive-or-submit choice for a web service connection, with the same members as AdapterOptions.
 */
namespace SourceCode.Workflow.Design.InfoPath
{
    public enum WebServiceConnectionOptions : int
    {
        ReceiveData,
        SubmitData
    }
}
