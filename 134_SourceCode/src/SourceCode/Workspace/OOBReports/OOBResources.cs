using System.Resources;

namespace SourceCode.Workspace.OOBReports
{
    /// <summary>
    /// The texts of the out-of-box reports: their names (ReportID_ and the report's Id) and the
    /// captions of their criteria pages, from the site's OOBReports resources.
    /// </summary>
    public static class OOBResources
    {
        public static ResourceManager GetAvailableResources()
        {
            return global::Resources.OOBReports.ResourceManager;
        }
    }
}
