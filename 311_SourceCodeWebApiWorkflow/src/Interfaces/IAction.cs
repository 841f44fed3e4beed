/*
 * A named action with metadata and a batchable flag, run with or without a sync flag.
 */
namespace SourceCode.Web.Api.Workflow.Interfaces
{
    public interface IAction
    {
        bool Batchable { get; }
        string MetaData { get; }
        string Name { get; }
        void Execute();
        void Execute(bool Sync);
    }
}
