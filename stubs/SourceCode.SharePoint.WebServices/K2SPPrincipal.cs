// Stand-in: a user or group of a site, as the users and groups web service
// (_vti_bin/K2SPUsersGroups.asmx) returns it.
namespace SourceCode.SharePoint.WebServices
{
    [System.Xml.Serialization.XmlInclude(typeof(K2SPUser))]
    [System.Xml.Serialization.XmlInclude(typeof(K2SPGroup))]
    public class K2SPPrincipal
    {
        public string LoginName { get; set; }

        public string Name { get; set; }

        public K2SPPrincipalType Type { get; set; }

        /// <summary>The claim of a claims user or group; null for a Windows account.</summary>
        public K2SPClaimInfo ClaimInfo { get; set; }

        public string Description { get; set; }

        /// <summary>The e-mail address of a user or group (K2SPUser keeps it too, through this).</summary>
        public string Email { get; set; }
    }
}
