// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum CheckinType
    {
        MinorCheckIn,
        MajorCheckIn,
        OverwriteCheckIn
    }
}
