using SourceCode.Configuration.Checklist.Controller;
using SourceCode.Configuration.Checklist.Model;

namespace SourceCode.Configuration.Checklist.View
{
    /// <summary>
    /// Follows an execution: the checklist window shows each task as it is added, runs and finishes;
    /// QueuedExecution tallies the results of a component's tasks.
    /// </summary>
    public interface ITaskView
    {
        void TaskAdded(Task task);

        void TaskStarted(Task task);

        void TaskUpdated(Task task);

        void TaskDependencyFailed(Task task);

        void Completed(Execution execution);

        void SingleCompleted(Execution execution);
    }
}
