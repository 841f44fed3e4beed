/*
 * Produces a readable error message for a workflow task identified by its serial number.
 */
using SourceCode.Client.Workflow;

namespace SourceCode.Client
{
    // Explodes an exception from the Worklist API into something more meaningful
    public interface IErrorFinder
    {
        string ErrorMessageFor(IWorkflowTask task, string serialNumber);
    }
}
