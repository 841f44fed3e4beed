/*
 * Returns a new ConnectionWrapper around the workflow client connection from ConnectionClass on
 * every call.
 */
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Wrappers;

namespace SourceCode.Web.Api.Workflow.DataContext
{
    public class WorkflowConnectionFactory : IConnectionFactory
    {
        public IConnection GetConnection()
        {
            return new ConnectionWrapper(Forms.Controls.Web.Utilities.ConnectionClass.GetWorkflowClientConnection());
        }
    }
}
