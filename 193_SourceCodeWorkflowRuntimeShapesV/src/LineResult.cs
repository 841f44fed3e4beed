/*
 * Runtime result for a line, adding nothing to the base fields; its constructor is empty.
 */
namespace SourceCode.Workflow.Runtime.ShapesView
{

    public class LineResult : RuntimeResult
    {
        #region Constructors

#pragma warning disable S1186
        public LineResult()
        {
        }
#pragma warning restore S1186

        #endregion Constructors
    }
}
