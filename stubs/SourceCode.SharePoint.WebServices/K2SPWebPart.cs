// Stand-in: a web part of a publishing page, as the publishing web service returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPWebPart
    {
        public string Title { get; set; }
        public string UniqueID { get; set; }
        public bool IsValueType { get; set; }
        public K2SPWebPartProperty[] Properties { get; set; }
    }
}
