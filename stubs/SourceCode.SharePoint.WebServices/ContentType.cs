// Stand-in: data contract of the content types web service (_vti_bin/K2SPContentTypes.asmx).
namespace SourceCode.SharePoint.WebServices
{
    public class ContentType
    {
        public string Name { get; set; }
        public string DocumentTemplateUrl { get; set; }
    }
}
