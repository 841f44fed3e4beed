// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// The identity of a user as its identity provider names it: the name id and its issuer.
    /// </summary>
    public class UserIdInfo : ClientValue
    {
        public string NameId { get; set; }
        public string NameIdIssuer { get; set; }
    }
}
