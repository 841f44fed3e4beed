/*
 * Base class for the workflow controllers. It holds the data context passed to its constructor,
 * and derived controllers use that context for workflow access.
 */
using System.Web.Http;
using SourceCode.Web.Api.Workflow.DataContext;

namespace SourceCode.Web.Api.Workflow.Controllers
{
    public abstract class WorkflowApiController : ApiController
    {
        protected internal IWorkflowDataContext DataContext { get; internal set; }

        protected WorkflowApiController(IWorkflowDataContext dataContext)
        {
            DataContext = dataContext;
        }
    }
}
