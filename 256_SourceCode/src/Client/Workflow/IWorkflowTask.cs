/*
 * A workflow task that extends the general task with its process instance, allocation flag and
 * allocated user, destination, data, status, view-flow URL, delegated users and event details.
 * IsAllocated is the only settable member added here.
 */
using SourceCode.Client.Tasks;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Client.Workflow
{
    public interface IWorkflowTask : ITask
    {
        IProcessInstance ProcessInstance { get; }

        bool IsAllocated { get; set; }

        string AllocatedUserFqn { get; }

        IActivityInstanceDestination ActivityInstanceDestination { get; }

        string Data { get; }

        WorkflowTaskStatus Status { get; }

        string ViewFlowUrl { get; }

        IDestinationCollection DelegatedUsers { get; }

        string Instruction { get; }

        string EventDescription { get; }

        string EventName { get; }
    }
}
