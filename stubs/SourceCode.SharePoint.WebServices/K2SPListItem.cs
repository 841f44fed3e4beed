// Stand-in: an item of a list, as the list items web service (_vti_bin/K2SPListItems.asmx) returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPListItem
    {
        public int ID { get; set; }

        public string Title { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Url { get; set; }
    }
}
