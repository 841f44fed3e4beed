using System.Collections;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
    /// <summary>
    /// An XML field collection, looked up by name or index, with a count.
    /// </summary>
    public interface IXmlFields : IEnumerable
    {
        IXmlField this[string Index] { get; }
        IXmlField this[int Index] { get; }
        int Count { get; }
    }
}
