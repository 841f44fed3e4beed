/*
 * Base for all task actions: name, kind, and whether a runtime form is required.
 */
namespace SourceCode.Client.Tasks
{
    public interface ITaskAction
    {
        string Name { get; }

        ActionType ActionType { get; }

        bool RequiresRuntimeForm { get; }
    }
}
