/*
 * Five form template trust levels, with unknown last at value four.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    public enum TrustLevels : int
    {
        restricted,
        domain,
        fullTrust,
        automatic,
        unknown
    }
}
