// Stand-in: a user or domain group as the users and groups web service returns it, the members
// the SharePoint functions broker reads.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPUser
    {
        public string LoginName { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public bool IsDomainGroup { get; set; }

        /// <summary>The claim of a claims user or group; null for a Windows account.</summary>
        public K2SPClaimInfo ClaimInfo { get; set; }
    }
}
