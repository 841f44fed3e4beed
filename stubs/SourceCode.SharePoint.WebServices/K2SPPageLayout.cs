// Stand-in: a page layout of a publishing site, as the publishing web service
// (_vti_bin/K2SPPublishingService.asmx) lists it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPPageLayout
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
    }
}
