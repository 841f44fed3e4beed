// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class FieldUrlValue : ClientValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }
}
