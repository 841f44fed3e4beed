/*
 * Forwards list requests to a framework method on the designer client, naming the config item
 * provider, its workflowContextPlugin class and its GetList method. Disposing this object also
 * disposes the injected designer client.
 */
using System.Threading;
using SourceCode.Designer.Client;

namespace SourceCode.WebDesigner.ServerProvider
{
    public class WorkflowContextProvider : IWorkflowContextProvider
    {
        const string ItemProviderId = "config";
        const string ItemProviderClassId = "workflowContextPlugin";
        const string ItemProviderMethod = "GetList";

        IDesignerClient _designerClient;

        public WorkflowContextProvider(IDesignerClient designerClient)
        {
            this._designerClient = designerClient;
        }

        public void Dispose()
        {
            _designerClient.Dispose();
        }

        public string GetList(string hostEnvironment, string hashesString)
        {
            // The host environment is passed both as the call's target and as the first argument,
            // and the current UI culture name goes with the call; a result that is not a string
            // comes back as null.
            string response = _designerClient.ExecuteFrameworkMethod(
                hostEnvironment,
                ItemProviderId,
                ItemProviderClassId,
                ItemProviderMethod,
                Thread.CurrentThread.CurrentUICulture.Name,
                new object[] { hostEnvironment, hashesString }) as string;
            return response;

        }
    }
}
