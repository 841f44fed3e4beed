// Stand-in: a user or domain group as the users and groups web service returns it, the members
// the SharePoint functions broker and the SharePoint browser read.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPUser : K2SPPrincipal
    {
        public bool IsDomainGroup { get; set; }
    }
}
