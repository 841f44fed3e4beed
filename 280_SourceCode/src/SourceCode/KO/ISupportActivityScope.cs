/*
 * Extends the process-scope contract, so implementers expose ActInstDestId alongside ProcInstId.
 */
namespace SourceCode.KO
{
    public interface ISupportActivityScope : ISupportProcessScope
    {
        int ActInstDestId { get; }
    }
}
