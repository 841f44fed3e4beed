/*
 * A task action adding no members beyond those of ITaskAction.
 */
namespace SourceCode.Client.Tasks
{
    public interface IWakeAction : ITaskAction
    {
    }
}
