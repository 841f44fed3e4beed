// Stand-in: a site collection as the sites web service (_vti_bin/K2SPSites.asmx) returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPSite
    {
        public System.Guid Id { get; set; }
        public string Url { get; set; }
    }
}
