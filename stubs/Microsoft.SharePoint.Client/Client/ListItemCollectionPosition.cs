// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ListItemCollectionPosition : ClientValue
    {
        public string PagingInfo { get; set; }
    }
}
