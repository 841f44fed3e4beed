/*
 * A collection of actions, indexed by name or position, enumerated untyped, with a count.
 */
using System.Collections;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
    public interface IActions : IEnumerable
    {
        IAction this[string value] { get; }
        IAction this[int value] { get; }
        int Count { get; }
    }
}
