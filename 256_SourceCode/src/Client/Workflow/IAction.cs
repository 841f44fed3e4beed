/*
 * A named action with a flag that tells whether it can be batched.
 */
namespace SourceCode.Client.Workflow
{
    public interface IAction
    {
        string Name { get; }

        bool Batchable { get; }
    }
}
