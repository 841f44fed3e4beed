// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ContentTypeId : ClientValue
    {
        public string StringValue { get; set; }
        public override string ToString() => StringValue;
    }
}
