/*
 * Answers whether the current user is an administrator of the workflow management server, using a
 * server object and connection string supplied by the caller and kept for the object's lifetime.
 */
using SourceCode.Workflow.Management;
using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Contexts
{
    class WorkflowManagementServerContext : IWorkflowManagementServerContext
    {
        private readonly WorkflowManagementServer _server;
        private readonly string _connectionString;

        public WorkflowManagementServerContext(WorkflowManagementServer server, string connectionString)
        {
            _server = server;
            _connectionString = connectionString;
        }

        public bool IsCurrentUserAdmin()
        {
            bool result = false;

            // Each call opens its own connection with the stored connection string. The finally
            // block closes it even when Open or IsCurrentUserAdmin throws, and the exception still
            // propagates, so false means only that the server answered false.
            using (_server.CreateConnection()) {
                try {
                    _server.Connection.Open(_connectionString);
                    result = _server.IsCurrentUserAdmin();
                }
                finally {
                    _server.Connection.Close();
                }
            }
            return result;
        }
    }
}
