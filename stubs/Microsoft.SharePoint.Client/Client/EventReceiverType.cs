// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum EventReceiverType
    {
        InvalidReceiver = -1,
        WebProvisioned = 10204,
    }
}
