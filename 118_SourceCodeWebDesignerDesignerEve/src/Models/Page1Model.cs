/*
 * Plain data holder for a destination site URL, document library and folder, all settable strings.
 */
namespace SourceCode.WebDesigner.Designer.Events.InfoPath.Models
{
    public class Page1Model
    {
        public string DestinationSharePointSiteUrl { get; set; }

        public string DestinationDocumentLibrary { get; set; }

        public string DestinationDocumentLibraryFolder { get; set; }
    }
}
