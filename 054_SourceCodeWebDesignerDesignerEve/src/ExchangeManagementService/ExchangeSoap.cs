/*
 * Declares the web service's four operations for a WCF client, each in the Begin/End asynchronous
 * pattern so the calls never block. AsyncPattern marks each Begin method as the start of one
 * service operation whose reply its End partner returns. The Action names the operation in the
 * request, and a ReplyAction of * accepts any reply action.
 */
namespace SourceCode.WebDesigner.Designer.Events.Exchange.ExchangeManagementService
{
    /// <summary>
    /// The contract of the designer's Exchange management web service (the event's WebServiceURL),
    /// written from the create-mailbox page that calls it: each call answers with an XML string.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://localhost/ExchangeService", ConfigurationName = "ExchangeManagementService.ExchangeSoap")]
    public interface ExchangeSoap
    {
        [System.ServiceModel.OperationContractAttribute(AsyncPattern = true, Action = "http://localhost/ExchangeService/GetEnvironmentDefaults", ReplyAction = "*")]
        System.IAsyncResult BeginGetEnvironmentDefaults(string connectionString, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Each End call takes the IAsyncResult returned by its own Begin call and rethrows any
        /// fault the call ended with.
        /// </summary>
        string EndGetEnvironmentDefaults(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern = true, Action = "http://localhost/ExchangeService/GetExchangeServers", ReplyAction = "*")]
        System.IAsyncResult BeginGetExchangeServers(System.AsyncCallback callback, object asyncState);

        string EndGetExchangeServers(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern = true, Action = "http://localhost/ExchangeService/GetStorageGroups", ReplyAction = "*")]
        System.IAsyncResult BeginGetStorageGroups(string server, System.AsyncCallback callback, object asyncState);

        string EndGetStorageGroups(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern = true, Action = "http://localhost/ExchangeService/GetMailboxDatabases", ReplyAction = "*")]
        System.IAsyncResult BeginGetMailboxDatabases(string server, string storageGroup, System.AsyncCallback callback, object asyncState);

        string EndGetMailboxDatabases(System.IAsyncResult result);
    }
}
