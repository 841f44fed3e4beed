/*
 * A data field collection, looked up by name or index, with a count and untyped enumeration.
 */
using System.Collections;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
    public interface IDataFields : IEnumerable
    {
        IDataField this[string Index] { get; }
        IDataField this[int Index] { get; }
        int Count { get; }
    }
}
