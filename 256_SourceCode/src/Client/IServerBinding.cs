/*
 * Supplies new connections to the workflow server and the host server, plus the base API
 * connection string.
 */
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Client;

namespace SourceCode.Client
{
    public interface IServerBinding
    {
        Connection CreateWorkflowConnection();
        BaseAPIConnection CreateHostServerConnection();
        string BaseAPIConnectionString();
    }
}
