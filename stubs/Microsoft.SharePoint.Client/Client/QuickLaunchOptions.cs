// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum QuickLaunchOptions
    {
        Off = 0,
        On = 1,
        DefaultValue = 2,
    }
}
