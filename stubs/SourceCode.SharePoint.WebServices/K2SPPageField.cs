// Stand-in: a publishing page field as the publishing web service (_vti_bin/K2SPPublishingService.asmx) returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPPageField
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string TypeAsString { get; set; }
        public bool Required { get; set; }
        public bool IsValueType { get; set; }
        public K2SPPageFieldProperty[] Properties { get; set; }
    }
}
