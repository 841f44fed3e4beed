using System.Collections;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
    /// <summary>
    /// Worklist items by index, with Count and TotalCount as separate figures, plus Clear and
    /// Refresh.
    /// </summary>
    public interface IWorklist : IEnumerable
    {
        IWorklistItem this[int index] { get; }
        int Count { get; }
        int TotalCount { get; }
        void Clear();
        void Refresh();
    }
}
