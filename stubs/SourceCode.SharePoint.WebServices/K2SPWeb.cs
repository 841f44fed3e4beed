// Stand-in: a site (web) as the webs web service (_vti_bin/K2SPWebs.asmx) returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPWeb
    {
        public System.Guid ID { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }

        public System.Guid ParentWebId { get; set; }

        public string WebTemplate { get; set; }

        public K2SPContentType[] ContentTypes { get; set; }
    }
}
