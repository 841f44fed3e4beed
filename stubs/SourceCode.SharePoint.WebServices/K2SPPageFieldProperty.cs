// Stand-in: a property of a publishing page field, as the publishing web service returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPPageFieldProperty
    {
        public string Name { get; set; }
        public string TypeAsString { get; set; }
    }
}
