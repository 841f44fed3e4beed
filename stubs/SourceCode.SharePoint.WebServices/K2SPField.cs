// Stand-in: a field of a list item or document with its value, as the list items and files web
// services return it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPField
    {
        public string InternalName { get; set; }

        public string Title { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }
    }
}
