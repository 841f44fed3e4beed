// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class FieldLookupValue : ClientValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; set; }
    }
}
