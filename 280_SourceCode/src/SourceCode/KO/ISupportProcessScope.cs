/*
 * Exposes only ProcInstId, the base scope that ISupportActivityScope builds on.
 */
namespace SourceCode.KO
{
    public interface ISupportProcessScope
    {
        int ProcInstId { get; }
    }
}
