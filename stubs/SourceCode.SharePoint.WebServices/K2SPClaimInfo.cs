// Stand-in: the claim behind a claims user or group, as the users and groups web service
// returns it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPClaimInfo
    {
        public string OriginalIssuer { get; set; }

        public string Value { get; set; }
    }
}
