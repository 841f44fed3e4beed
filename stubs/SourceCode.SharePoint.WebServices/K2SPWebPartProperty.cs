// Stand-in: a property of a publishing page web part, as the publishing web service returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPWebPartProperty
    {
        public string Name { get; set; }
        public string TypeAsString { get; set; }
    }
}
