// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum CheckOutType
    {
        Online,
        Offline,
        None
    }
}
