// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class FieldUserValue : FieldLookupValue
    {
        public string Email { get; set; }
        public static FieldUserValue FromUser(string userName) => new FieldUserValue { LookupId = -1, LookupValue = userName };
    }
}
