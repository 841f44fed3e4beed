// Stand-in: a content type of a site, as the content types web service
// (_vti_bin/K2SPContentTypes.asmx) lists it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPContentType
    {
        public string Name { get; set; }

        public string ID { get; set; }

        public string Group { get; set; }

        public string ParentName { get; set; }

        public string ParentWebTitle { get; set; }
    }
}
