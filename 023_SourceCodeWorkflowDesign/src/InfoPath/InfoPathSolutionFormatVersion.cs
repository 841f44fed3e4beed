/*
 * Three solution format versions from Office2003 to Office2007, valued zero to two.
 */
namespace SourceCode.Workflow.Design.InfoPath
{
    public enum InfoPathSolutionFormatVersion : int
    {
        Office2003,
        Office2003SP1,
        Office2007
    }
}
