/*
 * A task action that carries a settable fully qualified name for the redirect.
 */
namespace SourceCode.Client.Tasks
{
    public interface IRedirectAction : ITaskAction
    {
        string FullyQualifiedName { get; set; }
    }
}
