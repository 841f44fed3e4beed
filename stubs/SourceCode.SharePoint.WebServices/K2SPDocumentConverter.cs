// Stand-in: a document converter of a site, as the publishing web service
// (_vti_bin/K2SPPublishingService.asmx) lists it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPDocumentConverter
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string TypeName { get; set; }
    }
}
