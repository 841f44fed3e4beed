/*
 * Lets a result object carry a settable hash string.
 */
namespace SourceCode.Workflow.Runtime.ShapesView
{
    public interface IResultHash
    {
        string Hash { get; set; }
    }
}
