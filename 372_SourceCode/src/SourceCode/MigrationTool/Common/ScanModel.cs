/*
 * Five string properties, even the count and time, with no behavior; the constructor leaves each
 * null.
 */
namespace SourceCode.MigrationTool.Common
{
    public class ScanModel
    {
        public string AppCatalogURL { get; set; }
        public string Status { get; set; }
        public string ArtifactsCount { get; set; }
        public string ScanTime { get; set; }
        public string RunID { get; set; }

        public ScanModel()
        {
        }
    }
}
